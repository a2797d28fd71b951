/*
 * A Grid-based toggle switch whose on/off state lives in the bindable ToggleChange property. Any
 * change to that value, whether from a binding or from code, runs ChangeSwitch, which slides the
 * circle and swaps colours read from application resources. SwitchToggled raises Tapped and then
 * redraws from the current value.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenberio.TraceViewer.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchControl :Grid
    {
        /// <summary>
        /// Defaults to false and binds TwoWay, so a bound view-model can both drive the switch and
        /// receive its state; the callback fires only when the stored value actually changes.
        /// </summary>
        public static readonly BindableProperty ToggleChangeProperty = BindableProperty.Create(nameof(ToggleChange), typeof(bool), typeof(SwitchControl), default(bool), BindingMode.TwoWay, propertyChanged: OnTogglePropertyChanged);

        public event EventHandler Tapped;

        public bool ToggleChange
        {
            get
            {
                return (bool)GetValue(ToggleChangeProperty);
            }
            set
            {
                SetValue(ToggleChangeProperty, value);
            }
        }

        /// <summary>
        /// Requested width, defaulting to 52.
        /// </summary>
        public static readonly BindableProperty WidthReqProperty = BindableProperty.Create(nameof(WidthReq), typeof(double), typeof(SwitchControl), 52d, BindingMode.TwoWay);

        public double WidthReq
        {
            get
            {
                return (double)GetValue(WidthReqProperty);
            }
            set
            {
                SetValue(WidthReqProperty, value);
            }
        }

        public SwitchControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ToggleChange is not inverted here, so the look only flips if a Tapped subscriber or a
        /// binding changes the value.
        /// </summary>
        private void SwitchToggled(object sender, EventArgs e)
        {
            Tapped?.Invoke(sender, e);

            // animate the toggle
            ChangeSwitch(ToggleChange);
        }

        private static void OnTogglePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as SwitchControl).ChangeSwitch((bool)newValue);
        }

        /// <summary>
        /// Because this is async void, callers return at once; fills and sizes change only after
        /// the 50 ms slide completes. On: the circle moves 22 right and grows to 24. Off: it
        /// returns to 0 and shrinks to 16.
        /// </summary>
        private async void ChangeSwitch(bool isToggled)
        {
            // animate the toggle
            if (isToggled)
            {
                await SwitchCircle.TranslateTo(22, 0, 50);
                SwitchCircle.Fill = new SolidColorBrush((Color)Application.Current.Resources["PrimaryWhite"]);
                SwitchRect.Fill = new SolidColorBrush((Color)Application.Current.Resources["SecondaryTitleColor"]);
                SwitchRect.Stroke = new SolidColorBrush((Color)Application.Current.Resources["SecondaryTitleColor"]);
                SwitchCircle.HeightRequest = 24;
                SwitchCircle.WidthRequest = 24;
            }
            else
            {
                await SwitchCircle.TranslateTo(0, 0, 50);
                SwitchCircle.Fill = new SolidColorBrush((Color)Application.Current.Resources["BluePrimaryLighterShade"]);
                SwitchRect.Fill = new SolidColorBrush((Color)Application.Current.Resources["PrimaryWhite"]);
                SwitchRect.Stroke = new SolidColorBrush((Color)Application.Current.Resources["BluePrimaryLighterShade"]);
                SwitchCircle.HeightRequest = 16;
                SwitchCircle.WidthRequest = 16;
            }
        }
    }
}

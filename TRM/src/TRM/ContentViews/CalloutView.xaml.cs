/*
 * Wraps a XAML-defined callout in a Xamarin.Forms view with four bindable properties, two strings
 * and two booleans, that default to two-way binding. Each property's change callback copies the
 * new value onto the view's binding context, but only when that context is a CalloutViewModel. The
 * view writes to the view model and never reads from it. A tap calls SetIsEnabled on the same view
 * model.
 */
using System;

using Prism.Mvvm;
using TRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TRM.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalloutView : ContentView
    {
        /// <summary>
        /// The change callback runs only when the stored value actually changes, so assigning the
        /// default empty string to a new view forwards nothing.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
                propertyName: "Title",
                returnType: typeof(string),
                declaringType: typeof(CalloutView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnTitlePropertyChanged);
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public static readonly BindableProperty DetailProperty =
            BindableProperty.Create(
                propertyName: "Detail",
                returnType: typeof(string),
                declaringType: typeof(CalloutView),
                defaultValue: string.Empty,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnDetailPropertyChanged);
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }

        /// <summary>
        /// The upper-left and lower-left flags are independent, and nothing here stops both from
        /// being true; each is forwarded exactly as set.
        /// </summary>
        public static readonly BindableProperty IsArrowUpperLeftProperty =
            BindableProperty.Create(
                propertyName: "IsArrowUpperLeft",
                returnType: typeof(bool),
                declaringType: typeof(CalloutView),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnIsArrowUpperLeftPropertyChanged);
        public bool IsArrowUpperLeft { get => (bool)GetValue(IsArrowUpperLeftProperty); set => SetValue(IsArrowUpperLeftProperty, value); }

        public static readonly BindableProperty IsArrowLowerLeftProperty =
             BindableProperty.Create(
                 propertyName: "IsArrowLowerLeft",
                 returnType: typeof(bool),
                 declaringType: typeof(CalloutView),
                 defaultValue: false,
                 defaultBindingMode: BindingMode.TwoWay,
                 propertyChanged: OnIsArrowLowerLeftPropertyChanged);
        public bool IsArrowLowerLeft { get => (bool)GetValue(IsArrowLowerLeftProperty); set => SetValue(IsArrowLowerLeftProperty, value); }

        private static void OnTitlePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A value set while the binding context is absent or of another type is dropped. It is
            // not replayed when a CalloutViewModel is assigned later.
            if (bindable?.BindingContext is CalloutViewModel vm)
                vm.Title = (string)newValue;
        }

        private static void OnDetailPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable?.BindingContext is CalloutViewModel vm)
                vm.Detail = (string)newValue;
        }

        private static void OnIsArrowUpperLeftPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable?.BindingContext is CalloutViewModel vm)
                vm.IsArrowUpperLeft = (bool)newValue;
        }

        private static void OnIsArrowLowerLeftPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable?.BindingContext is CalloutViewModel vm)
                vm.IsArrowLowerLeft = (bool)newValue;
        }

        public CalloutView()
        {
            InitializeComponent();
            // Start alignment on both axes makes the view take its content's size instead of
            // stretching to fill its parent.
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
        }

        void OnTapped(object sender , EventArgs e)
        {
            // A tap does nothing unless the binding context is a CalloutViewModel.
            if (BindingContext is CalloutViewModel vm)
            {
                vm.SetIsEnabled(false, true);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenberio.TraceViewer.CustomRenderer;
using Fenberio.TraceViewer.Shared.VisualStateManagerEx;
using Projection.Messages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Extensions;
using TRM.Services;
using TRM.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemSettingPage : PopUpBase
    {
        private DateTime LastUsedTime = DateTime.Now;
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The template is built once and shared by every radio button that uses it; brushes are
        /// looked up at that moment, so resources must already be loaded in Application.Current or
        /// the ellipses get no colour.
        /// </summary>
        private static readonly ControlTemplate RadioButtonTemplate = new ControlTemplate(CreateRadioButtonTemplate);

        public SystemSettingPage()
        {
            // You must set this to false!!!
            CloseWhenBackgroundIsClicked = false;
            InitializeComponent();
            this.imageButtonView.Confirmed += ImageButtonView_Confirmed;
            this.imageButtonView.Cancelled += ImageButtonView_Cancelled;
            this.picker.SelectedIndexChanged += Picker_SelectedIndexChanged;
            this.FixationSwitchControl.PropertyChanged += FixationSwitchControl_PropertyChanged;
        }

        private static Grid CreateRadioButtonTemplate()
        {
            var root = new Grid();
            // The name scope lets the visual state setters find "CheckEllipse" and the other
            // targets by name; without the RegisterName calls below, the Checked and Unchecked
            // states would change nothing.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(root, nameScope);
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Checked shows the outer ring and the filled inner dot and hides the plain ring;
            // Unchecked is the exact inverse, so the three opacities must stay in step across both
            // states.
            var checkedState = new VisualState { Name = "Checked" };
            checkedState.Setters.Add(new Setter { TargetName = "CheckEllipse", Property = VisualElement.OpacityProperty, Value = 1d });
            checkedState.Setters.Add(new Setter { TargetName = "CheckSecondaryEllipse", Property = VisualElement.OpacityProperty, Value = 1d });
            checkedState.Setters.Add(new Setter { TargetName = "UncheckEllipse", Property = VisualElement.OpacityProperty, Value = 0d });

            var uncheckedState = new VisualState { Name = "Unchecked" };
            uncheckedState.Setters.Add(new Setter { TargetName = "CheckEllipse", Property = VisualElement.OpacityProperty, Value = 0d });
            uncheckedState.Setters.Add(new Setter { TargetName = "CheckSecondaryEllipse", Property = VisualElement.OpacityProperty, Value = 0d });
            uncheckedState.Setters.Add(new Setter { TargetName = "UncheckEllipse", Property = VisualElement.OpacityProperty, Value = 1d });

            var checkedStates = new VisualStateGroup { Name = "CheckedStates" };
            checkedStates.States.Add(checkedState);
            checkedStates.States.Add(uncheckedState);
            VisualStateManager.SetVisualStateGroups(root, new VisualStateGroupList { checkedStates });

            // UWP gets a smaller circle, 20 outer and 10 inner against 24 and 12 elsewhere,
            // keeping the inner dot at half the outer size.
            double outerSize = Device.RuntimePlatform == Device.UWP ? 20d : 24d;
            double innerSize = Device.RuntimePlatform == Device.UWP ? 10d : 12d;

            var ellipseGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(ellipseGrid, 0);

            var uncheckEllipse = new Xamarin.Forms.Shapes.Ellipse
            {
                StyleId = "UncheckEllipse",
                AutomationId = "UncheckEllipse",
                Fill = FindBrush("PrimaryWhite"),
                HeightRequest = outerSize,
                HorizontalOptions = LayoutOptions.Center,
                Stroke = FindBrush("BluePrimaryLighterShade"),
                StrokeThickness = 2d,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = outerSize
            };
            ellipseGrid.Children.Add(uncheckEllipse);

            var checkEllipse = new Xamarin.Forms.Shapes.Ellipse
            {
                StyleId = "CheckEllipse",
                AutomationId = "CheckEllipse",
                HeightRequest = outerSize,
                HorizontalOptions = LayoutOptions.Center,
                Stroke = FindBrush("SecondaryTitleColor"),
                StrokeThickness = 2d,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = outerSize
            };
            ellipseGrid.Children.Add(checkEllipse);

            var checkSecondaryEllipse = new Xamarin.Forms.Shapes.Ellipse
            {
                StyleId = "CheckSecondaryEllipse",
                AutomationId = "CheckSecondaryEllipse",
                Fill = FindBrush("SecondaryTitleColor"),
                HeightRequest = innerSize,
                HorizontalOptions = LayoutOptions.Center,
                Stroke = FindBrush("SecondaryTitleColor"),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = innerSize
            };
            ellipseGrid.Children.Add(checkSecondaryEllipse);

            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("UncheckEllipse", uncheckEllipse);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("CheckEllipse", checkEllipse);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("CheckSecondaryEllipse", checkSecondaryEllipse);

            // The ellipses sit in column 0, 25 units wide, and the radio button's own content is
            // placed in the auto-sized column 1.
            root.Children.Add(ellipseGrid);

            var contentPresenter = new ContentPresenter
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(contentPresenter, 1);
            root.Children.Add(contentPresenter);

            return root;
        }

        /// <summary>
        /// Returns null when there is no running application, the key is missing or the resource is
        /// not a Brush.
        /// </summary>
        private static Brush FindBrush(string key)
        {
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object value))
                return value as Brush;
            return null;
        }

        private async void FixationSwitchControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of State is persisted and broadcast, so other property changes on the
            // switch do not write to storage.
            if (e.PropertyName != "State") return;
            await SecureStorage.SetAsync(SystemConfigData.SystemDisplayFixationKey, FixationSwitchControl.State.ToString());
            MessagingService.Current.SendMessage(new ScreenDisplayModeMessages()
            {
                State = FixationSwitchControl.State
            });
        }

        private bool backgroundTaskModeSwitching;

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = this.picker.SelectedIndex;
            if (selectedIndex == -1) return;
            // The flag is raised while the two lock boxes are set from code, so their own change
            // handling can tell this apart from a user tap.
            backgroundTaskModeSwitching = true;
            // Index 3 is the only mode that checks both locks; every other index clears them.
            this.OffScreenLock.IsChecked = selectedIndex == 3;
            this.KtoWebLock.IsChecked = selectedIndex == 3;
            backgroundTaskModeSwitching = false;
        }

        private async void ImageButtonView_Confirmed(object sender, EventArgs e)
        {
            // The old mode is read before the new one is written, because the restart decision
            // below compares the two.
            string instName = SystemConfigData.SelectedSystemInst.Id;
            string serverInfo = await SecureStorage.GetAsync(string.Format(SystemConfigData.SystemInstanceServerFormat, instName));
            List<string> instNames = SystemConfigData.SystemInstances.Keys.ToList();
            instNames.Remove(instName);
            string oldSelectIndex = await SecureStorage.GetAsync(string.Format(SystemConfigData.BackgroundTaskModeFormat, instName));
            await Task.WhenAll(SecureStorage.SetAsync(SystemConfigData.SystemDisplayFixationKey, FixationSwitchControl.State.ToString()),
                SecureStorage.SetAsync(string.Format(SystemConfigData.BackgroundTaskModeFormat, instName), this.picker.SelectedIndex.ToString()));
            MessagingService.Current.SendMessage(new ScreenDisplayModeMessages()
            {
                State = FixationSwitchControl.State
            });
            // Stored entries keyed by the other instance names are removed, so only the selected
            // instance's entry is kept.
            foreach (string item in instNames)
                SecureStorage.Remove(item);
            // A restart path is taken only for an instance that can switch and already has stored
            // server info; otherwise the choices are just saved and the popup stays open.
            if (SystemConfigData.SelectedSystemInst.CanSwitch)
                if (!string.IsNullOrEmpty(serverInfo))
                {
                    string newSelectIndex = this.picker.SelectedIndex.ToString();
                    if (SystemConfigData.SelectedSystemInst.SwitchServer)
                    {
                        // With server switching, a restart happens when the mode changed or the
                        // program type changed; if neither changed, nothing further happens and
                        // the popup stays open.
                        if (oldSelectIndex != newSelectIndex || SystemConfigData.SelectedSystemInst.ChangProgramType)
                        {
                            // Moving into mode 3 from a different mode sets the automatic screen
                            // update flag; choosing mode 3 again leaves it untouched.
                            if (oldSelectIndex != newSelectIndex && this.picker.SelectedIndex == 3)
                                await SecureStorage.SetAsync(SystemConfigData.UpdateScreenAutomatic, "True");
                            await Task.WhenAll(SecureStorage.SetAsync(SystemConfigData.SystemServerSelectKey, await this.LocalizationResourceManager.GetValueAsync("SwitchServer")),
                                SecureStorage.SetAsync(SystemConfigData.SilenceProgram, await this.LocalizationResourceManager.GetValueAsync("RestartApp")));
                            this.Navigation.TryRemovePopupPageAsync(this);
                            // Routing back to the main page after the popup is removed starts the
                            // reconnection with the values just stored.
                            MessagingService.Current.SendMessage(new FirstConnectionSuccessedMessages() { RouteRequest = "///NavigationPage/Fenberio.TraceViewer.Shared.Views.MainPage" });
                        }
                    }
                    else
                        if (SystemConfigData.SelectedSystemInst.ChangProgramType)
                    {
                        if (oldSelectIndex != newSelectIndex && this.picker.SelectedIndex == 3)
                            await SecureStorage.SetAsync(SystemConfigData.UpdateScreenAutomatic, "True");
                        // Without server switching, the restart marker is removed instead of set,
                        // so the new program type takes effect without the silent restart.
                        SecureStorage.Remove(SystemConfigData.SilenceProgram);
                        this.Navigation.TryRemovePopupPageAsync(this);
                        MessagingService.Current.SendMessage(new FirstConnectionSuccessedMessages() { RouteRequest = "///NavigationPage/Fenberio.TraceViewer.Shared.Views.MainPage" });
                    }
                }
        }

        /// <summary>
        /// Cancel discards edits by reloading the stored values into the controls before closing.
        /// </summary>
        private async void ImageButtonView_Cancelled(object sender, EventArgs e)
        {
            string instName = SystemConfigData.SelectedSystemInst.Id;
            string value = await SecureStorage.GetAsync(SystemConfigData.SystemDisplayFixationKey);
            // A missing or empty stored value counts as not fixed; any text other than exactly
            // "False" counts as fixed.
            if (string.IsNullOrEmpty(value) || Boolean.FalseString.Equals(value, StringComparison.Ordinal))
                this.FixationSwitchControl.State = false;
            else
                this.FixationSwitchControl.State = true;
            // When no mode is stored, the first item is selected if the list has any, else nothing
            // is selected.
            value = await SecureStorage.GetAsync($"BackgroundTaskMode{instName}");
            if (!string.IsNullOrEmpty(value))
                this.picker.SelectedIndex = Convert.ToInt32(value);
            else if (this.picker.ItemsSource != null && this.picker.ItemsSource.Cast<string>().Count() > 0)
                this.picker.SelectedIndex = 0;
            else
                this.picker.SelectedIndex = -1;
            Navigation.TryRemovePopupPageAsync(this);
        }
    }
}

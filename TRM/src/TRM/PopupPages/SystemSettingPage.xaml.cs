/*
 * A popup settings page that gives its radio buttons a shared, code-built template and switches
 * its layout between portrait and landscape whenever its size changes. It hands lifecycle and
 * input events to a SystemSettingPageViewModel taken from BindingContext. On appearing, UWP and
 * macOS wait until the page is visible and then focus the gridlines checkbox, while other
 * platforms ask the view model to hide the main page. On disappearing it shows the main page again
 * and publishes a menu selection with MenuId 1. _Width and _Height hold the last size that was
 * laid out, so repeated allocations of the same size are skipped.
 */
#nullable enable
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.GlobalFlags;
using Fenberio.TraceViewer.Utilities;
using Prism.Events;
using Prism.Navigation;
using TRM.Events;
using TRM.Utilities;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemSettingPage: Fenberio.TraceViewer.CustomRenderer.PopUpBase
    {
        /// <summary>
        /// Both start at 0, so the first allocation with a nonzero height always applies a layout.
        /// </summary>
        private double _Width = 0;
        private double _Height = 0;
        
        /// <summary>
        /// The ControlTemplate object is shared by every page instance, but its factory runs each
        /// time the template is applied. Each radio button therefore gets its own Grid and
        /// ellipses.
        /// </summary>
        private static readonly ControlTemplate RadioButtonTemplate = new ControlTemplate(CreateRadioButtonTemplate);

        public SystemSettingPage()
        {
            InitializeComponent();
            // This must run after InitializeComponent, which creates RadioButtonStk. Only direct
            // RadioButton children are templated; buttons nested deeper keep their default look.
            foreach (var radioButton in RadioButtonStk.Children.OfType<RadioButton>()) radioButton.ControlTemplate = RadioButtonTemplate;

            if (Device.RuntimePlatform is "iOS" or "Android")
            {
                BackgroundColor = Color.Transparent;
            }

            if(Device.RuntimePlatform == "iOS")
            {
                // Only iOS clears HasSystemPadding; other platforms keep the value inherited from
                // the base popup.
                HasSystemPadding = false;
            }

            // Tapping outside the popup does not dismiss it, and OnBackButtonPressed also consumes
            // the hardware back button.
            CloseWhenBackgroundIsClicked = false;
        }

        /// <summary>
        /// Builds a two-column grid. The 25-unit column holds the stacked indicator ellipses, and
        /// the auto-sized column holds a ContentPresenter that shows the button's own content.
        /// </summary>
        private static Grid CreateRadioButtonTemplate()
        {
            var root = new Grid();
            // The state setters locate their targets by TargetName, which resolves through the
            // name scope attached to root. The RegisterName calls below make the three ellipses
            // findable by those names.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(root, nameScope);
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25) });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Checked shows the outer ring and the inner dot and hides the plain ring; Unchecked
            // does the reverse. RadioButton switches between these state names within the
            // CheckedStates group.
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

            // UWP uses a 20-unit ring with a 10-unit dot, other platforms 24 and 12, so the dot is
            // always half the ring size.
            double outerSize = Device.RuntimePlatform == Device.UWP ? 20d : 24d;
            double innerSize = Device.RuntimePlatform == Device.UWP ? 10d : 12d;

            var ellipseGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(ellipseGrid, 0);

            // All three ellipses share one grid cell and are drawn in the order they are added, so
            // this plain ring sits at the bottom.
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

            // No Fill is set, so only the ring outline draws, and the inner dot added next sits on
            // top of it.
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
        /// neither a Color (wrapped in a SolidColorBrush) nor a Brush.
        /// </summary>
        private static Brush? FindBrush(string key)
        {
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object value))
                return value is Color color ? new SolidColorBrush(color) : value as Brush;
            return null;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // This global flag is reset every time the page appears, before the platform split.
            ClsGlobalFlags.controlPopBackFlag = false;
            
            if (Device.RuntimePlatform is "UWP" or "macOS")
            {
                await Task.Run(() =>
                {
                    // On UWP and macOS this polls every 50 ms on a worker thread until the page
                    // becomes visible, then focuses. Focus is always marshalled back to the main
                    // thread, because controls can only be touched there.
                    while (!IsVisible)
                    {
                        Task.Delay(50).Wait();
                    }
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ShowGridlinesCheckbox.Focus();
                    });
                });
            }
            else
            {
                // Only non-UWP, non-macOS platforms hide the main page here, yet OnDisappearing
                // shows it again on every platform.
                if(BindingContext is SystemSettingPageViewModel viewModel) viewModel.ChangeMainPageVisibility(false);
            }   
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // A null or different BindingContext skips both the visibility change and the event
            // publish.
            if (!(BindingContext is SystemSettingPageViewModel viewModel)) return;
            viewModel.ChangeMainPageVisibility(true);
            viewModel.PublishMenuSelectionChangeEvent(new MenuSelectionChangeEventData { MenuId = 1 });
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            
            // This runs on every allocation, before the early return, so it also sees repeated
            // sizes.
            DeviceUtil.ChangeStatusProperty(width, height);

            // Layout is skipped when the height is unchanged and either the width is unchanged or
            // the device is small. For example, going from 400x800 to 800x800 relayouts a normal
            // device but is ignored on a small one. Any change in height always relayouts.
            if ((DeviceUtil.IsASmallDevice() || width == _Width) && height == _Height) return;
            _Width = width;
            _Height = height;
                
            // Height greater than width is portrait, which selects the stacked vertical layout.
            // For example, 400x800 gives a vertical stack with spacing 14.
            var isPortrait = _Height > _Width;

            SystemDetailsStk.Orientation = isPortrait ? StackOrientation.Vertical : StackOrientation.Horizontal;
            // In landscape, spacing grows with width; an 840-wide page gives 840 / 14 = 60.
            SystemDetailsStk.Spacing = isPortrait ? 14 : _Width / 14;
            SystemDetailsStk.Margin = isPortrait
                ? new Thickness(18, 18, 24, 0)
                : new Thickness(18, 18, 18, 0);

            RadioButtonStk.Orientation = isPortrait ? StackOrientation.Vertical : StackOrientation.Horizontal;
            // In landscape, an 840-wide page gives 840 / 20 = 42.
            RadioButtonStk.Spacing = isPortrait ? 12 : _Width / 20;
            RadioButtonStk.Margin = isPortrait
                ? new Thickness(-5, 12, 0, 0)
                : new Thickness(-5, 6, 0, 6);

            // The divider and the height spacer appear only in portrait, and the connections
            // spacer only in landscape.
            RadioButtonBoxView.IsVisible = isPortrait;
            HeightBox.IsVisible = isPortrait;
            ConnectionsHeightBox.IsVisible = !isPortrait;
        }
        
        private void GridLinesSwitchToggled(object? sender, ToggledEventArgs e)
        {
            if (!(BindingContext is SystemSettingPageViewModel viewModel)) return;
            // On platforms other than Android and iOS, toggling the switch publishes nothing from
            // here.
            if (Device.RuntimePlatform is "Android" or "iOS") viewModel.PublishSystemSetting();
        }
        
        private void TxtLabelCountFocused(object sender, EventArgs e)
        {
            if(!(sender is Entry entry) || !(BindingContext is SystemSettingPageViewModel viewModel)) return;
            // The entry's text is captured when it gains focus, so the view model holds the value
            // from before the edit.
            viewModel.LastFocusedCountValue = entry.Text;
        }
        
        private void XLabelCountUnfocused(object sender, EventArgs e)
        {
            // Losing focus on the count entry passes straight to the view model; without a
            // matching view model nothing happens.
            if (BindingContext is not SystemSettingPageViewModel viewModel) return;
            viewModel.XLabelUnfocus();
        }
        
        private void OnLblCountTextChanging(object sender, EventArgs args)
        {
            if (BindingContext is not SystemSettingPageViewModel viewModel) return;
            // Handles a text-changing event with plain EventArgs and passes it on with no
            // arguments, so the view model has to read the current text itself.
            viewModel.XLabelTextChanging();
        }

        private async void CustomNavBarSystemSettingsBackTapped(object? sender, EventArgs e)
        {
            if (BindingContext is SystemSettingPageViewModel viewModel)
            {
                // The await takes place inside an async void handler, so an exception from
                // NavigateToHome is not returned to the caller.
                await viewModel.NavigateToHome();
            }
        }
    }
}

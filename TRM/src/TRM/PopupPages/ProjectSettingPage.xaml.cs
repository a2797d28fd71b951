/*
 * Code-behind for a popup page that edits project settings. It passes entry, picker and back
 * events to ProjectSettingPageViewModel, changes the layout with orientation, and builds the radio
 * button template in code. The constructor shares one template across three radios and subscribes
 * to the view model's FocusVpPicker notifications. OnAppearing and OnDisappearing hide and restore
 * the main page on non-desktop devices and set ClsGlobalFlags.controlPopBackFlag, which the back
 * handler also writes. Validation is split by platform: on UWP the new and old text are passed on,
 * while on Android and iOS nulls are passed.
 */
using System;
using System.Threading.Tasks;
using Common.GlobalFlags;
using Fenberio.TraceViewer.CustomRenderer;
using Fenberio.TraceViewer.Utilities;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectSettingPage : PopUpBase
    {
        /// <summary>
        /// Last allocated size, so OnSizeAllocated can skip the relayout when the size has not
        /// changed. Both start at 0, so the first non-zero allocation always takes the layout
        /// branch.
        /// </summary>
        private double _Width;
        private double _Height;

        public ProjectSettingPage()
        {
            InitializeComponent();
            // One ControlTemplate is shared by the three radios; LoadDataTemplate runs as its
            // factory, so each radio gets its own indicator tree.
            DecimalRadio.ControlTemplate = MetrePerNanoSecondRadio.ControlTemplate = FeetPerNanoSecondRadio.ControlTemplate = new ControlTemplate(LoadDataTemplate);

            if (Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
            {
                BackgroundColor = Color.Transparent;
            }

            if (Device.RuntimePlatform == "iOS")
            {
                HasSystemPadding = false;
            }

            if (Device.RuntimePlatform == "Android")
            {
                HasKeyboardOffset = true;
            }

            CloseWhenBackgroundIsClicked = false;

            // The subscription is made only if the binding context is already the view model at
            // this point; a context assigned later gets no handler.
            if (BindingContext is ProjectSettingPageViewModel viewModel)
            {
                viewModel.PropertyChanged += async (sender, args) =>
                {
                    // Every PropertyChanged raised with this name triggers focusing, whatever the
                    // property's value.
                    if (args.PropertyName.Equals(nameof(viewModel.FocusVpPicker)))
                    {
                       await FocusToEntry();
                    }
                };
            }

        }

        /// <summary>
        /// Always returns true, so the default back navigation is consumed even when the context is
        /// not the view model. The decision runs later on the main thread: if CheckChanges returns
        /// true the page stays and the flag is true; otherwise the flag is cleared and the view
        /// model navigates home.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ProjectSettingPageViewModel viewModel)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await viewModel.CheckChanges())
                    {
                        ClsGlobalFlags.controlPopBackFlag = true;
                    }
                    else
                    {
                        ClsGlobalFlags.controlPopBackFlag = false;
                        await viewModel.NavigateToHome();
                    }
                });
            }

            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Set on every appearance, before the idiom check.
            ClsGlobalFlags.controlPopBackFlag = true;

            // On phone or tablet this hides the main page instead of focusing. The else branch
            // focuses the UWP entry, and it also runs when the binding context is not the view
            // model, on any idiom.
            if (BindingContext is ProjectSettingPageViewModel viewModel && DeviceInfo.Idiom != DeviceIdiom.Desktop)
            {
                viewModel.ChangeMainPageVisibility(false);
            }
            else
            {
                await FocusToEntry();
            }
        }

        protected override void OnDisappearing()
        {
            if (BindingContext is ProjectSettingPageViewModel viewModel)
            {
                if (DeviceInfo.Idiom != DeviceIdiom.Desktop)
                {
                    // Undoes OnAppearing on non-desktop devices: menu selection is published as id
                    // 1 and the main page is shown again.
                    viewModel.PublishMenuSelectionChangeEvent(new Events.MenuSelectionChangeEventData() { MenuId = 1 });
                    viewModel.ChangeMainPageVisibility(true);
                }
            }

            base.OnDisappearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Called on every allocation, before the unchanged-size check.
            DeviceUtil.ChangeStatusProperty(width, height);

            if (width != _Width || height != _Height)
            {
                _Width = width;
                _Height = height;

                // A square size counts as landscape.
                bool isPortrait = _Height > _Width;

                // Only larger devices that are not UWP are adjusted; small devices and UWP keep
                // the layout from XAML.
                if (DeviceUtil.IsASmallDevice() == false && Device.RuntimePlatform != "UWP")
                {
                    VpMobileEntry.WidthRequest = isPortrait ? width : width / 3;

                    VpUnitsStk.Orientation = isPortrait ? StackOrientation.Vertical : StackOrientation.Horizontal;
                    VpUnitsStk.Spacing = isPortrait ? 20 : 50;

                    UnitsStk.Orientation = isPortrait ? StackOrientation.Vertical : StackOrientation.Horizontal;

                    // In landscape the spacing grows with width, for example 1400 / 14 = 100.
                    UnitsStk.Spacing = isPortrait ? 12 : _Width / 14;

                    SaveMobileBtn.HorizontalOptions = isPortrait ? LayoutOptions.FillAndExpand : LayoutOptions.CenterAndExpand;
                    SaveMobileBtn.Padding = isPortrait ? new Thickness(0) : new Thickness(10, 0);

                    // The width request is only set in landscape, for example 1200 wide gives 400;
                    // in portrait FillAndExpand governs.
                    if (!isPortrait)
                    {
                        SaveMobileBtn.WidthRequest = width / 3;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the entry's text at the moment it gains focus, before any edit.
        /// </summary>
        private void VpFocused(object sender, EventArgs e)
        {
            if (BindingContext is ProjectSettingPageViewModel vm && sender is Entry entry)
            {
                vm.LastFocusedEntryValue = entry.Text;
            }
        }

        private void VpUnfocused(object sender, EventArgs e)
        {
            if (BindingContext is ProjectSettingPageViewModel vm)
            {
                vm.VpUnfocused();
            }
        }

        /// <summary>
        /// Wired on all platforms but acts only on UWP; Android and iOS go through
        /// OnTextChangingMobile.
        /// </summary>
        private void OnTextChangingUwp(object sender, TextChangedEventArgs args)
        {
            if (BindingContext is ProjectSettingPageViewModel vm)
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    vm.ValidateVp(args.NewTextValue, args.OldTextValue);
                }
            }
        }

        /// <summary>
        /// Acts only on UWP.
        /// </summary>
        private void VpPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            if (BindingContext is ProjectSettingPageViewModel vm)
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    vm.VpSelectionChange();
                }
            }
        }

        private void OnTextChangingMobile(object sender, EventArgs e)
        {
            if (BindingContext is ProjectSettingPageViewModel vm)
            {
                if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
                {
                    // Mobile validation gets no text values; both arguments are null.
                    vm.ValidateVp(null, null);
                }
            }
        }

        private void CustomNavBarProjectSettingsBackTapped(object sender, EventArgs e)
        {
            if (BindingContext is ProjectSettingPageViewModel vm)
            {
                vm.CloseProjectSettings();
            }
        }

        /// <summary>
        /// On a thread-pool thread, polls IsVisible every 50 ms, blocking that thread, until the
        /// page is visible, then posts Focus to the main thread. The task completes once the focus
        /// call is posted, not once focus is done, and it does not finish while the page stays
        /// invisible.
        /// </summary>
        private async Task FocusToEntry()
        {
            await Task.Run(() =>
            {
                while (!IsVisible)
                {
                    Task.Delay(50).Wait();
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    UwpVpCustomEntry.Focus();
                });
            });
        }

        /// <summary>
        /// Builds the radio button visual in code: a grid with a 25-unit indicator column and an
        /// auto-sized content column. Three ellipses stack in the indicator cell, and the
        /// CheckedStates group switches their opacity.
        /// </summary>
        private object LoadDataTemplate () {
            var contentTemplate = new Grid ();
            // The name scope lets the state setters' TargetName values find the ellipses
            // registered below.
            Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope ();
            Xamarin.Forms.Internals.NameScope.SetNameScope (contentTemplate, nameScope);

            var uncheckEllipse = new Ellipse ();
            var checkEllipse = new Ellipse ();
            var checkSecondaryEllipse = new Ellipse ();
            nameScope.RegisterName ("UncheckEllipse", uncheckEllipse);
            if (uncheckEllipse.StyleId == null)
                uncheckEllipse.StyleId = "UncheckEllipse";
            nameScope.RegisterName ("CheckEllipse", checkEllipse);
            if (checkEllipse.StyleId == null)
                checkEllipse.StyleId = "CheckEllipse";
            nameScope.RegisterName ("CheckSecondaryEllipse", checkSecondaryEllipse);
            if (checkSecondaryEllipse.StyleId == null)
                checkSecondaryEllipse.StyleId = "CheckSecondaryEllipse";

            contentTemplate.SetValue (Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter ().ConvertFromInvariantString ("25,Auto"));

            // Checked shows the outer ring and the inner dot and hides the plain ring; Unchecked
            // does the reverse.
            var checkedState = new VisualState { Name = "Checked" };
            checkedState.Setters.Add (new Setter { TargetName = "CheckEllipse", Property = VisualElement.OpacityProperty, Value = 1d });
            checkedState.Setters.Add (new Setter { TargetName = "CheckSecondaryEllipse", Property = VisualElement.OpacityProperty, Value = 1d });
            checkedState.Setters.Add (new Setter { TargetName = "UncheckEllipse", Property = VisualElement.OpacityProperty, Value = 0d });

            var uncheckedState = new VisualState { Name = "Unchecked" };
            uncheckedState.Setters.Add (new Setter { TargetName = "CheckEllipse", Property = VisualElement.OpacityProperty, Value = 0d });
            uncheckedState.Setters.Add (new Setter { TargetName = "CheckSecondaryEllipse", Property = VisualElement.OpacityProperty, Value = 0d });
            uncheckedState.Setters.Add (new Setter { TargetName = "UncheckEllipse", Property = VisualElement.OpacityProperty, Value = 1d });

            // The state names Checked and Unchecked must match the states the radio button enters,
            // or no setters apply.
            var checkedStates = new VisualStateGroup { Name = "CheckedStates" };
            checkedStates.States.Add (checkedState);
            checkedStates.States.Add (uncheckedState);
            var visualStateGroups = new VisualStateGroupList ();
            visualStateGroups.Add (checkedStates);
            contentTemplate.SetValue (VisualStateManager.VisualStateGroupsProperty, visualStateGroups);

            // All three ellipses share this cell and overlap, centred; only opacity decides which
            // one shows.
            var indicatorGrid = new Grid ();
            indicatorGrid.SetValue (Grid.ColumnProperty, 0);
            indicatorGrid.SetValue (View.HorizontalOptionsProperty, LayoutOptions.End);
            indicatorGrid.SetValue (View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);

            uncheckEllipse.SetValue (Element.AutomationIdProperty, "UncheckEllipse");
            uncheckEllipse.Fill = GetResourceBrush ("PrimaryWhite");
            uncheckEllipse.SetValue (VisualElement.HeightRequestProperty, 24d);
            uncheckEllipse.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Center);
            uncheckEllipse.Stroke = GetResourceBrush ("BluePrimaryLighterShade");
            uncheckEllipse.SetValue (Shape.StrokeThicknessProperty, 2d);
            uncheckEllipse.SetValue (View.VerticalOptionsProperty, LayoutOptions.Center);
            uncheckEllipse.SetValue (VisualElement.WidthRequestProperty, 24d);
            indicatorGrid.Children.Add (uncheckEllipse);

            checkEllipse.SetValue (Element.AutomationIdProperty, "CheckEllipse");
            checkEllipse.SetValue (VisualElement.HeightRequestProperty, 24d);
            checkEllipse.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Center);
            checkEllipse.Stroke = GetResourceBrush ("SecondaryTitleColor");
            checkEllipse.SetValue (Shape.StrokeThicknessProperty, 2d);
            checkEllipse.SetValue (View.VerticalOptionsProperty, LayoutOptions.Center);
            checkEllipse.SetValue (VisualElement.WidthRequestProperty, 24d);
            indicatorGrid.Children.Add (checkEllipse);

            checkSecondaryEllipse.SetValue (Element.AutomationIdProperty, "CheckSecondaryEllipse");
            checkSecondaryEllipse.Fill = GetResourceBrush ("SecondaryTitleColor");
            // The inner dot is half the ring size (12 against 24), so it sits inside the checked
            // ring.
            checkSecondaryEllipse.SetValue (VisualElement.HeightRequestProperty, 12d);
            checkSecondaryEllipse.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Center);
            checkSecondaryEllipse.Stroke = GetResourceBrush ("SecondaryTitleColor");
            checkSecondaryEllipse.SetValue (View.VerticalOptionsProperty, LayoutOptions.Center);
            checkSecondaryEllipse.SetValue (VisualElement.WidthRequestProperty, 12d);
            indicatorGrid.Children.Add (checkSecondaryEllipse);

            contentTemplate.Children.Add (indicatorGrid);

            // Shows the radio's own Content in the second column, beside the indicator.
            var contentPresenter = new ContentPresenter ();
            contentPresenter.SetValue (Grid.ColumnProperty, 1);
            contentPresenter.SetValue (View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
            contentTemplate.Children.Add (contentPresenter);

            return contentTemplate;
        }

        /// <summary>
        /// Looks up the key in the page resources first, then in the application resources. A Color
        /// is wrapped in a new SolidColorBrush, a Brush is returned as is, and a missing key or any
        /// other type gives null, which leaves that fill or stroke unset.
        /// </summary>
        private Brush GetResourceBrush (string key) {
            object value = null;
            if (Resources == null || !Resources.TryGetValue (key, out value))
                Application.Current?.Resources?.TryGetValue (key, out value);
            if (value is Color color)
                return new SolidColorBrush (color);
            return value as Brush;
        }
    }
}

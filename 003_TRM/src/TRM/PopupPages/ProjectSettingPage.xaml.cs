using System;
using System.Threading.Tasks;
using Common.GlobalFlags;
using Fenberio.TraceViewer.CustomRenderer;
using Fenberio.TraceViewer.Utilities;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectSettingPage : PopUpBase
    {
        private double _Width;
        private double _Height;

        public ProjectSettingPage()
        {
            InitializeComponent();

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

            // The subscription happens only if the XAML has already set a
            // ProjectSettingPageViewModel during InitializeComponent. A context assigned
            // afterwards never gets the FocusVpPicker handler.
            if (BindingContext is ProjectSettingPageViewModel viewModel)
            {
                viewModel.PropertyChanged += async (sender, args) =>
                {
                    if (args.PropertyName.Equals(nameof(viewModel.FocusVpPicker)))
                    {
                       await FocusToEntry();
                    }
                };
            }

        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ProjectSettingPageViewModel viewModel)
            {
                // Back is always consumed by returning true; whether to leave is decided later
                // here, because CheckChanges must be awaited and an override cannot await.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // When CheckChanges is true the popup stays open and the flag stays set; only
                    // when it is false is the flag cleared and the page navigates home.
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

            ClsGlobalFlags.controlPopBackFlag = true;

            // The else branch also runs when the context is not the view model, not just on
            // desktop, so focusing is attempted whenever the main page is not hidden.
            if (BindingContext is ProjectSettingPageViewModel viewModel && DeviceInfo.Idiom != DeviceIdiom.Desktop)
            {
                viewModel.ChangeMainPageVisibility(false);
            }
            else
            {
                // async void: an exception from FocusToEntry is not observed by the caller.
                await FocusToEntry();
            }
        }

        protected override void OnDisappearing()
        {
            if (BindingContext is ProjectSettingPageViewModel viewModel)
            {
                if (DeviceInfo.Idiom != DeviceIdiom.Desktop)
                {
                    // Non-desktop only, mirroring OnAppearing, where the main page was hidden on
                    // the same idioms.
                    viewModel.PublishMenuSelectionChangeEvent(new Events.MenuSelectionChangeEventData() { MenuId = 1 });
                    viewModel.ChangeMainPageVisibility(true);
                }
            }

            base.OnDisappearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            DeviceUtil.ChangeStatusProperty(width, height);

            // Size callbacks repeat with unchanged values, so the layout is rebuilt only when
            // width or height actually changes.
            if (width != _Width || height != _Height)
            {
                _Width = width;
                _Height = height;

                // A square size counts as landscape.
                bool isPortrait = _Height > _Width;

                // For example, at 900 by 600 (landscape) the entry gets 300 wide, UnitsStk spacing
                // is 900 / 14 ≈ 64.3 and the save button gets 300 wide.
                if (DeviceUtil.IsASmallDevice() == false && Device.RuntimePlatform != "UWP")
                {
                    VpMobileEntry.WidthRequest = isPortrait ? width : width / 3;

                    VpUnitsStk.Orientation = isPortrait ? StackOrientation.Vertical : StackOrientation.Horizontal;
                    VpUnitsStk.Spacing = isPortrait ? 20 : 50;

                    UnitsStk.Orientation = isPortrait ? StackOrientation.Vertical : StackOrientation.Horizontal;

                    UnitsStk.Spacing = isPortrait ? 12 : _Width / 14;

                    SaveMobileBtn.HorizontalOptions = isPortrait ? LayoutOptions.FillAndExpand : LayoutOptions.CenterAndExpand;
                    SaveMobileBtn.Padding = isPortrait ? new Thickness(0) : new Thickness(10, 0);

                    // Portrait relies on FillAndExpand and leaves any earlier WidthRequest in
                    // place.
                    if (!isPortrait)
                    {
                        SaveMobileBtn.WidthRequest = width / 3;
                    }
                }
            }
        }

        private void VpFocused(object sender, EventArgs e)
        {
            if (BindingContext is ProjectSettingPageViewModel vm && sender is Entry entry)
            {
                // Keeps the text as it was when focus arrived, so the view model can use it after
                // editing.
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

        private void OnTextChangingUwp(Entry sender, TextChangedEventArgs args)
        {
            if (BindingContext is ProjectSettingPageViewModel vm)
            {
                if (Device.RuntimePlatform == "UWP")
                {
                    vm.ValidateVp(args.NewTextValue, args.OldTextValue);
                }
            }
        }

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
                    // Both texts are passed as null, so ValidateVp must cope with null arguments
                    // on mobile.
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
        /// Waits off the UI thread, polling IsVisible every 50 ms, and does not finish while the
        /// page stays invisible.
        /// </summary>
        private async Task FocusToEntry()
        {
            await Task.Run(() =>
            {
                while (!IsVisible)
                {
                    Task.Delay(50).Wait();
                }

                // Focus touches a native control, so it has to run on the main thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    UwpVpCustomEntry.Focus();
                });
            });
        }
    }
}

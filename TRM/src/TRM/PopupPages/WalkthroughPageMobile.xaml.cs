/*
 * Code-behind for a popup page that walks the user through the app's flyout menu on mobile. When
 * the view model's WalkthroughId changes, or the page's size changes while in landscape, it
 * scrolls the menu and icon lists so the flyout item for that step is visible. OnSizeAllocated
 * also sets the view model's portrait flag, sizes the message frame and, on iOS, passes the left
 * safe-area inset to the view model. The back button is always handled here and is routed to the
 * view model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using TRM.Utilities;
using System.ComponentModel;
using System.Threading.Tasks;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughPageMobile : PopupPage
    {
        /// <summary>
        /// Last allocated size, so the landscape scroll runs only when the size actually changes.
        /// </summary>
        double _Width;
        double _Height;

        [SuppressMessage("Designer", "CA1001:Types that own disposable fields should be disposable")]    
        public WalkthroughPageMobile()
        {
            // An issue with popup page that interferes with realising layouts. Turning off HasSystemPadding is a workaround
            // (https://github.com/rotorgames/Rg.Plugins.Popup/issues/366). 
            InitializeComponent();
            if (Device.RuntimePlatform == "iOS")
                HasSystemPadding = false;

            // Subscribes only if the binding context already exists right after
            // InitializeComponent. Steps 4 and 5 show the fifth flyout item, and steps 2 and 3
            // show the first.
            if (BindingContext is WalkthroughMobilePageViewModel vm)
                vm.PropertyChanged += async (sender, args) =>
                {
                    if (args.PropertyName.Equals(nameof(WalkthroughMobilePageViewModel.WalkthroughId)))
                    {
                        if (vm.WalkthroughId == 4 || vm.WalkthroughId == 5)
                            await ScrollToBottom();
                        else if (vm.WalkthroughId == 2 || vm.WalkthroughId == 3)
                            await ScrollToTop();
                    }
                };
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (BindingContext is WalkthroughMobilePageViewModel vm)
            {
                // A square size counts as landscape.
                bool portrait = height > width;
                vm.IsPortrait = portrait;

                // For example, a width of 360 in portrait gives 300, a tablet in landscape at 1200
                // gives 400, and a phone in landscape at 800 gives about 363.6.
                OnboardingMsgFrame.WidthRequest = portrait? width / 1.2 : DeviceInfo.Idiom == DeviceIdiom.Tablet? width / 3: width / 2.2;                

                if (width != _Width || height != _Height)
                {
                    _Width = width;
                    _Height = height;

                    if (!portrait)
                    {
                        if (vm.WalkthroughId == 4 || vm.WalkthroughId == 5)
                            await ScrollToBottom();
                        else if (vm.WalkthroughId == 2 || vm.WalkthroughId == 3)
                            await ScrollToTop();
                    }
                }

                if (Device.RuntimePlatform == "iOS")
                {
                    Thickness safeAreaInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
                    vm.SafeAreaInsetsLeft = safeAreaInsets.Left;
                }
            }
        }

        /// <summary>
        /// Checks in order: an open exit alert is cancelled, a visible action icon exits the guide,
        /// and otherwise SkipOption("Yes") is called.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is WalkthroughMobilePageViewModel vm)
            {
                if (vm.IsExitAlertVisible)
                    vm.CancelAlert();
                else if (vm.IsActionIconVisible)
                    vm.ExitGuide();
                else if (!vm.IsExitAlertVisible)
                    vm.SkipOption("Yes");
            }

            // Returning true stops the default back navigation.
            return true;
        }

        protected async Task ScrollToBottom()
        {
            // Does nothing in portrait. Both lists scroll to the same item so they stay aligned.
            if (BindingContext is WalkthroughMobilePageViewModel vm && !vm.IsPortrait)
            {
                // Needs at least five flyout items, or the indexer throws.
                var res = vm.FlyoutItems[4];
                await Task.Delay(300);
                FlyoutMenuList.ScrollTo(res, ScrollToPosition.MakeVisible, false);
                FlyoutIconList.ScrollTo(res, ScrollToPosition.MakeVisible, false);
            }
        }

        protected async Task ScrollToTop()
        {
            if (BindingContext is WalkthroughMobilePageViewModel vm && !vm.IsPortrait)
            {
                var res = vm.FlyoutItems[0];
                await Task.Delay(300);
                FlyoutMenuList.ScrollTo(res, ScrollToPosition.MakeVisible, false);
                FlyoutIconList.ScrollTo(res, ScrollToPosition.MakeVisible, false);
            }
        }
    }
}

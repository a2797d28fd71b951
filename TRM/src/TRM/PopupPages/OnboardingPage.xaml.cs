/*
 * Onboarding popup that switches between portrait and landscape layouts when its size changes, and
 * sets the indicator and bottom navigation margins to match. Its button hands off to the bound
 * view model. The back button is intercepted to ask for confirmation before exiting the app, and
 * both size and back handling do their UI work on the main thread.
 */
using Common;
using Common.DependencyServiceInterfaces;
using Common.Localizations;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Utilities;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage : PopupPage
    {
        /// <summary>
        /// Last size applied, so the layout is only rebuilt when width or height actually changes.
        /// </summary>
        double _Width;
        double _Height;
        public OnboardingPage()
        {
            InitializeComponent();

            if(Device.RuntimePlatform == "iOS" || Device.RuntimePlatform == "Android")
                BackgroundColor = Color.Transparent;

            if(Device.RuntimePlatform is "iOS")
                HasSystemPadding = false;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            DeviceUtil.ChangeStatusProperty(width, height);
            MainThread.BeginInvokeOnMainThread(()=>
            {
                if (width != _Width || height != _Height)
                {
                    _Width = width;
                    _Height = height;

                    // Portrait only when height exceeds width, so a square 400x400 size counts as
                    // landscape.
                    var IsPortrait = _Height > _Width;

                    PortraitView.IsVisible = IsPortrait;
                    LandscapeView.IsVisible = !IsPortrait;

                     // Margin
                    OnboardingIndicator.Margin = IsPortrait ? 
                     new Thickness(40, 0, 0, 40):
                     new Thickness(30, 0, 0, 30);

                    // Margin
                    OnboardingBottomNavStk.Margin = IsPortrait ?
                     new Thickness(0,0,40,22):
                     new Thickness(0,0,30,20);
                }
            });
        }

        /// <summary>
        /// Does nothing if the binding context is not an OnboardingPageViewModel.
        /// </summary>
        void NavigateToHome(object sender, EventArgs e) =>
            (BindingContext as ViewModels.OnboardingPageViewModel)?.ShowWalkthrough();

        /// <summary>
        /// Returning true consumes the back press, so the popup stays open while the confirmation
        /// is shown, and also when PageUtil refuses to open it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                {
                    var result = await new CustomAlertPageMobile(new Fenberio.TraceViewer.Models.CustomAlertData()
                    {
                        Title = AppResources.Confirmation,
                        Message = AppResources.MobileCloseConfirmation,
                        ConfirmText = AppResources.Yes,
                        CancelText = AppResources.Cancel,
                        NewEntryText = null,
                        IsDisplayAlert = true
                    },
                    true, 1).Show();
                    // Only a result equal to "true" exits the app; any other answer leaves the
                    // popup open.
                    if (result.Equals("true"))
                        DependencyService.Get<IExitApplication>().ExitApplication();
                }
            });
            return true;
        }
    }
}

/*
 * Popup page for entering Wi‑Fi settings. The constructor picks the open and close animation and
 * backdrop behaviour by platform. Each time the allocated size changes, the layout is rearranged
 * by orientation and device type. On appearing, desktop platforms wait for the page to become
 * visible and then focus the SSID entry, while mobile platforms show a snackbar when the bound
 * view model reports a password error.
 */
using System;
using System.Threading.Tasks;
using Common.Localizations;
using Fenberio.TraceViewer.Utilities;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using TRM.Controls;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenberio.TraceViewer.CustomRenderer;
using TRM.ViewModels;

namespace TRM.PopupPages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WiFiSettingPage : PopUpBase
    {
        /// <summary>
        /// Last size handled by OnSizeAllocated, so the layout is only redone when the size
        /// actually changes. Starting at 0 means the first real allocation always triggers it.
        /// </summary>
        private double _Width = 0;
        private double _Height = 0;

        public WiFiSettingPage()
        {
            InitializeComponent();

            // On Android and iOS the popup slides in from and out to the bottom over 200 ms, on a
            // themed backdrop.
            if (Xamarin.Forms.Device.RuntimePlatform == "Android" || Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                Animation = new SystemDialogAnimation()
                {
                    DurationIn = 200,
                    DurationOut = 200,
                    PositionIn = MoveAnimationOptions.Bottom,
                    PositionOut = MoveAnimationOptions.Bottom
                };
                BackgroundColor = (Color)Application.Current.Resources["PopupBgColor"];
            }
            else
            {
                // On all other platforms, tapping outside the popup does not dismiss it.
                CloseWhenBackgroundIsClicked = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != _Width || height != _Height)
            {
                _Width = width;
                _Height = height;

                // Orientation comes from the device display, not from the width and height passed
                // in.
                if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                {
                    WifiInfoEntryStk.Orientation = StackOrientation.Vertical;
                    WifiBtnsStk.HorizontalOptions = LayoutOptions.FillAndExpand;
                    // Only larger devices get the tightened spacing and the -40 bottom margin.
                    if (!DeviceUtil.IsASmallDevice())
                    {
                        WifiInfoEntryStk.Spacing = 0;
                        WifiSettingStk.Margin = new Thickness(0, 0, 0, -40);
                    }
                }
                else
                {
                    WifiInfoEntryStk.Orientation = StackOrientation.Horizontal;
                    WifiBtnsStk.HorizontalOptions = LayoutOptions.EndAndExpand;
                    if (!DeviceUtil.IsASmallDevice())
                    {
                        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                        {
                            // Spacing scales with width, e.g. a 800-wide landscape phone gets 800
                            // / 6.8 ≈ 117.6.
                            WifiInfoEntryStk.Spacing = _Width / 6.8;
                            WifiSettingStk.Margin = new Thickness(64, 0, 64, -40);
                        }
                        else if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
                        {
                            WifiInfoEntryStk.Spacing = _Width / 5.4;
                            // For example, a width of 1200 gives spacing ≈ 222.2 and side margins
                            // of 200 each.
                            WifiSettingStk.Margin = new Thickness(_Width / 6, 0, _Width / 6, -40);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reruns the appearing logic on demand, so focus or the error snackbar can be reapplied
        /// without the page being shown again.
        /// </summary>
        public void IsBackgroundPopupExists()
        {
            OnAppearing();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var pVMMobile = BindingContext as WiFiSettingPageViewModel;
            // The page may not be visible yet when OnAppearing runs, so a background task polls
            // IsVisible every 50 ms. The focus call is then marshalled to the main thread, because
            // UI elements must be touched there.
            if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "macOS")
            {
                await Task.Run(() =>
                {
                    while (!IsVisible)
                    {
                        Task.Delay(50).Wait();
                    }
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        WiFiSsidUwpEntry.Focus();
                    });
                });
            }
            else if (pVMMobile != null && pVMMobile.ShowPasswordError)
            {
                var action = new SnackBarActionOptions
                {
                    Text = "OK",
                    ForegroundColor = (Color)Application.Current.Resources["PrimaryColor"]
                };
                // The message is the localized invalid-password text followed by the SSID in
                // quotes. It stays for 1 second and has a single OK action.
                var options = new SnackBarOptions
                {
                    MessageOptions = new MessageOptions()
                    {
                        Message = AppResources.InvalidPassword + " \"" + pVMMobile.Ssid + "\"",
                        Foreground = (Color)Application.Current.Resources["PrimaryWhite"],
                        Font = Font.SystemFontOfSize(16),
                        Padding = new Thickness(20d)
                    },
                    Duration = TimeSpan.FromMilliseconds(1000),
                    CornerRadius = new Thickness(4),
                    BackgroundColor = (Color)Application.Current.Resources["ToastBackgroundColor"],
                    Actions = new[]
                    {
                        action
                    }
                };

                await showToast.DisplaySnackBarAsync(options);
            }
        }
    }
}

/*
 * Shows the log popup and lets the user save its logs. The constructor adjusts background and
 * padding per mobile platform. On UWP and macOS, each appearance waits on a background task until
 * the page is visible, then moves focus to the Download button. The back tap closes the top popup,
 * and the download tap asks the LogPageViewModel in BindingContext to save the logs, showing a
 * brief snackbar only when that succeeds.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using Prism.Mvvm;
using Fenberio.TraceViewer.Controls;
using Fenberio.TraceViewer.Utilities;
using Common.Localizations;
using Common.GlobalFlags;
using TRM.ViewModels;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogPage : PopupPage
    {
        public LogPage()
        {
            InitializeComponent();
            // Only iOS and Android get a transparent background, so desktop platforms keep the
            // default background colour.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                BackgroundColor = Color.Transparent;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Only iOS turns off system padding, so the popup can extend into the areas the
                // system would otherwise pad.
                HasSystemPadding = false;
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The flag is cleared on every appearance, before any platform-specific work runs.
            ClsGlobalFlags.controlPopBackFlag = false;

            if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.macOS)
            {
                // The loop waits in 50 ms steps until IsVisible is true, then keyboard focus goes
                // to the Download button once the desktop dialog is shown.
                await Task.Run(() =>
                {
                    while (IsVisible != true)
                    {
                        Task.Delay(50).Wait();
                    }
                    // The wait loop runs on a worker thread, so the focus change is sent back to
                    // the main UI thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        DownloadLogsBtn.Focus();
                    });
                });
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Runs after the base layout on every size change and passes the new width and height
            // on.
            DeviceUtil.ChangeStatusProperty(width, height);
        }

        private async void CustomNavBarLogViewBackTapped(object sender, EventArgs e)
        {
            // The stack check means a tap when no popup is open makes no pop call.
            if (PopupNavigation.Instance.PopupStack.Count > 0) { await Application.Current.MainPage.Navigation.PopPopupAsync(true); }
        }

        private async void DownloadTapped(object sender, EventArgs e)
        {
            // If the binding context is not a LogPageViewModel, the tap does nothing.
            if (BindingContext is LogPageViewModel lPageVM)
            {
                // A false result from DownloadLogs shows no message.
                if (lPageVM.DownloadLogs())
                {
                    Xamarin.CommunityToolkit.UI.Views.Options.SnackBarOptions optionsSuccessToast = new Xamarin.CommunityToolkit.UI.Views.Options.SnackBarOptions
                    {
                        MessageOptions = new Xamarin.CommunityToolkit.UI.Views.Options.MessageOptions
                        {
                            Message = "Log saved",
                            Foreground = (Color)Application.Current.Resources["PrimaryWhite"],
                            Font = Font.SystemFontOfSize(16),
                            Padding = new Thickness(20),
                        },
                        Duration = TimeSpan.FromMilliseconds(1000),
                        CornerRadius = new Thickness(4),
                        BackgroundColor = (Color)Application.Current.Resources["ToastBackgroundColor"]
                    };
                    await showToast.DisplaySnackBarAsync(optionsSuccessToast);
                }
            }
        }
    }
}

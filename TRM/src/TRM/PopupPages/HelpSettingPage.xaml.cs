/*
 * A popup page that, once shown, moves keyboard focus to its cancel button and closes itself with
 * animation when the close handler runs.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpSettingPage : PopupPage
    {

        public HelpSettingPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Waits on a worker thread, checking visibility every 50 ms, so the UI thread is not
            // blocked while the popup becomes visible.
            await Task.Run(() =>
            {
                while (IsVisible == false)
                {
                    Task.Delay(50).Wait();
                }

                // The focus call is sent back to the main thread because UI controls must be
                // changed there.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    CancelBtn.Focus();
                });
            });
        }

        private async void CloseClicked(object sender, EventArgs e)
        {
            // Passing true animates the popup's removal from the popup stack.
            await Navigation.PopPopupAsync(true);
        }

    }
}

/*
 * Shows a popup alert that callers can await. Show pushes the page onto the popup stack and
 * returns a task that finishes with a string once a button handler pops the page. Confirm gives
 * "true", or "existingproject" in triple-button mode. The secondary button gives "newproject" only
 * in triple-button mode. Close gives "false".
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenberio.TraceViewer.Models;

namespace Fenberio.TraceViewer.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomAlertPage
    {
        /// <summary>
        /// Static, so every instance shares it; CloseClicked sets it back to true.
        /// </summary>
        public static bool AllowExitPopUp = true;
        /// <summary>
        /// Created fresh by each Show call; until then it is null, so the handlers' ?. calls
        /// complete nothing.
        /// </summary>
        private TaskCompletionSource<string> _tcs;
        public Command ClickEvent { get; set; }
        private bool _IsTripleBtnAlert;

        public CustomAlertData data { get; set; }

        public CustomAlertPage(CustomAlertData data)
        {
            InitializeComponent();
            _IsTripleBtnAlert = data.IsTripleBtnAlert;
            // The data only reaches the view model when the XAML supplies a
            // CustomAlertPageViewModel as BindingContext.
            var context = BindingContext as ViewModels.CustomAlertPageViewModel;
            if (context != null)
                context.CustomAlertData = data;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Task.Run(() =>
            {
                // Polls every 50 ms on a pool thread, then moves to the main thread because Focus
                // must run there.
                while (!IsVisible)
                    Task.Delay(50).Wait();
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    CancelBtn.Focus();
                });
            });
        }

        public async Task<string> Show()
        {
            _tcs = new TaskCompletionSource<string>();
            await Application.Current.MainPage.Navigation.PushPopupAsync(this);
            return await _tcs.Task;
        }

        #region Helpers

        private async void ConfirmBtnClicked(object sender, EventArgs e)
        {
            if (BindingContext is ViewModels.CustomAlertPageViewModel)
            {
                // The page is popped before the result is set, so the awaiting caller resumes only
                // after the popup is gone.
                await (Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Navigation));
                if (_IsTripleBtnAlert)
                {
                    _tcs?.TrySetResult("existingproject");
                }
                else
                {
                    _tcs?.TrySetResult("true");
                }
            }
        }

        private async void SecondaryConfirmBtnClicked(object sender, EventArgs e)
        {
            if (BindingContext is ViewModels.CustomAlertPageViewModel)
            {
                await (Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Navigation));
                // In two-button mode no result is set here, so the task from Show stays pending.
                if (_IsTripleBtnAlert)
                    _tcs?.TrySetResult("newproject");
            }
        }

        private async void CloseClicked(object sender, EventArgs e)
        {
            AllowExitPopUp = true;
            await (Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Navigation));
            // TrySetResult returns false instead of throwing if the task was already completed.
            _tcs?.TrySetResult("false");
        }

        #endregion
    }
}

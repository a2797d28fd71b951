/*
 * Shows a modal popup alert with a message, a cancel button and an optional confirm button that
 * runs a caller-supplied command. The constructor fills the bound alert data, OnAppearing focuses
 * the cancel button once the page is visible, and CloseClicked dismisses the popup.
 */
using Prism.Navigation;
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
    public partial class ExitAlertPage : PopupPage
    {
        public Fenberio.TraceViewer.Models.CustomAlertData Data { get; set; }
        /// <summary>
        /// A null clickEvent leaves the confirm button without a command.
        /// </summary>
        public ExitAlertPage(string message, Command clickEvent=null, bool showConfirm = true, string title = "Confirmation", string cancelText = "Cancel", string confirmText = "Confirm")
        {
            InitializeComponent ();
            Data = new Fenberio.TraceViewer.Models.CustomAlertData() {
                Message = message,
                Title = title,
                ConfirmText = confirmText,
                CancelText = cancelText
            };
            // Bindings read this Data instance, so assigning a new Data later does not update the
            // page.
            BindingContext = Data;
            ConfirmBtn.Command = clickEvent;
            ConfirmBtn.IsVisible = showConfirm;
            // Tapping the background does not close the popup, so only its buttons dismiss it.
            CloseWhenBackgroundIsClicked = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Task.Run(() =>
            {
                // Polls every 50 ms on a worker thread until the page is visible, then marshals
                // the focus call to the UI thread.
                while (!IsVisible) { Task.Delay(50).Wait(); }
                MainThread.BeginInvokeOnMainThread(() => { CancelBtn.Focus(); });
            });
        }
        private async void CloseClicked(object sender, EventArgs e)
        {
            // Removes this popup with animation.
            await Navigation.PopPopupAsync(true);
        }
    }
}

/*
 * Shows the result of an import as a popup: the message text, a success or failure icon in both
 * the desktop and mobile layouts, an optional extra button wired to a caller-supplied handler, and
 * a dismiss button. Dismissing closes the popup and can then ask the bound
 * ImportMessagePageViewModel to open the Wi-Fi page. On UWP and macOS the dismiss button gets
 * keyboard focus once the page becomes visible.
 */
using Common.Localizations;
using Fenberio.TraceViewer.Extensions;
using Prism.Commands;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Threading.Tasks;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportMessagePage : PopupPage
    {
        /// <summary>
        /// Set once by the constructor and read only in DismissClicked.
        /// </summary>
        private bool _NavigateToWifi;
        public ImportMessagePage(string message, bool isSuccessful, string btnText, 
            string dismissText, bool isBtnVisible = false, System.EventHandler eventHandler = null, 
            bool NavigateToWifi = false)
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
                BackgroundColor = Color.Transparent;

            MessageLbl.Text = message;
            MessageMobileLbl.Text = message;
            SuccessfulImportImg.IsVisible = isSuccessful;
            SuccessfulImportMobileImg.IsVisible = isSuccessful;

            UnSuccessfulImportImg.IsVisible = !isSuccessful;
            UnSuccessfulImportMobileImg.IsVisible = !isSuccessful;

            CustomBtn.Text = btnText;
            CustomBtn.IsVisible = isBtnVisible;
            // The handler is attached even when the button is hidden.
            CustomBtn.Clicked += eventHandler;

            DismissBtn.Text = dismissText;

            _NavigateToWifi = NavigateToWifi;

            // With a second button shown, dismiss takes the secondary style; otherwise it is the
            // primary action.
            DismissBtn.BackgroundColor = CustomBtn.IsVisible ?
                (Color)Application.Current.Resources["SecondaryButtonDesktopColor"] :
                (Color)Application.Current.Resources["PrimaryColor"];

            DismissBtn.TextColor = CustomBtn.IsVisible ?
                (Color)Application.Current.Resources["DarkTextDesktopColor"] :
                (Color)Application.Current.Resources["PrimaryWhite"]; 
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.macOS)
            {
                await Task.Run(() =>
                {
                    // Polls every 50 ms on a worker thread until the page is visible; Focus is
                    // then marshalled back to the main thread.
                    while (!IsVisible)
                        Task.Delay(50).Wait();

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        DismissBtn.Focus();
                    });
                });
            }
        }

        private async void DismissClicked(object sender, System.EventArgs e)
        {
            await Navigation.PopPopupAsync();

            var vm = BindingContext as ImportMessagePageViewModel;

            // If the binding context is not that view model, dismissing only closes the popup.
            if (_NavigateToWifi && vm != null)
                await vm.NavigateToWifiPage();
        }
    }
}

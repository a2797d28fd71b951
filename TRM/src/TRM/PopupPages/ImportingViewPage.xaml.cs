/*
 * A popup that is shown while a file is being imported. The constructor tints the progress bar
 * and, on Android and iOS, applies the shared popup background. OnAppearing either moves focus to
 * the close button on UWP and macOS or sizes the icon frame corners for the device. Closing marks
 * the bound view model as cancelled, logs a failed import, shows a failure message and removes
 * this popup from the popup stack. The hardware back button is consumed, so closing goes through
 * the close button.
 */
using Fenberio.TraceViewer.Utilities;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System.Linq;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Localizations;
using System.Threading.Tasks;
using Fenberio.TraceViewer.DbModels;

namespace TRM.PopupPages
{
    /// <summary>
    /// ImportingFile Popup
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImportingViewPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Constructor          

        /// <summary>
        /// Page Initialization 
        /// </summary>
        public ImportingViewPage()
        {
            InitializeComponent();

            // An alpha of 40 out of 255 keeps the progress track mostly transparent.
            UwpProgressBar.BackgroundColor = System.Drawing.Color.FromArgb(40, 234, 69, 18);
            if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
            {
                ImportingPopup.BackgroundColor = (Color)Application.Current.Resources["PopupBgColor"];
            }
        }

        #endregion

        #region Overrided Properties

        /// <summary>
        /// Appear the Content
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "macOS")
            {
                await Task.Run(() =>
                {
                    // Polls every 50 ms on a worker thread until the page is visible, then sets
                    // focus on the main thread, where UI controls must be touched.
                    while (!IsVisible)
                    {
                        Task.Delay(50).Wait();
                    }
                    MainThread.BeginInvokeOnMainThread(() => { CloseBtn.Focus(); });
                });
            }
            else
            {
                // Both frames share one radius: 36 on iOS phones, 40 on iOS tablets, and 44 on
                // every other case, such as Android.
                if ((DeviceInfo.Idiom == DeviceIdiom.Phone) && (Device.RuntimePlatform == "iOS"))
                {
                    ImportingDeviceIconFrame.CornerRadius = ImportingPhoneIconFrame.CornerRadius = 36;
                }
                else if ((DeviceInfo.Idiom == DeviceIdiom.Tablet) && (Device.RuntimePlatform == "iOS"))
                {
                    ImportingDeviceIconFrame.CornerRadius = ImportingPhoneIconFrame.CornerRadius = 40;
                }
                else
                {
                    ImportingDeviceIconFrame.CornerRadius = ImportingPhoneIconFrame.CornerRadius = 44;
                }
            }
        }

        #endregion

        #region Click Event

        /// <summary>
        /// Close the Callout
        /// </summary>
        private async void CloseClicked(object sender, System.EventArgs e)
        {
            (BindingContext as ImportingViewPageViewModel).IsCancelled = true;
            // The cancellation is recorded in the log as an unsuccessful import.
            LogDataModel logDataModel = new LogDataModel
            {
                LogTitle = "Import File Status",
                LogDate = System.DateTime.Now,
                Logs = new System.Collections.Generic.List<Logs> { new Logs { Key = "Status:", Value = AppResources.ImportUnsuccessful, StatusId = 401 } }
            };
            LogUtil.AddLog(logDataModel);
            // The failure message is pushed only when PageUtil allows an ImportMessagePage to
            // open.
            if (PageUtil.CanPopupPageOpen("ImportMessagePage"))
            {
                await Navigation.PushPopupAsync(new ImportMessagePage(AppResources.ImportUnsuccessful, false, null, AppResources.Close, false, null, false));
            }
            // Finds this popup on the stack by matching its type name in ToString.
            Rg.Plugins.Popup.Pages.PopupPage popUpPage = PopupNavigation.Instance.PopupStack.FirstOrDefault(w => w.ToString().Contains("ImportingViewPage"));
            if (popUpPage != null && !PageUtil.CanPopupPageOpen("ImportingViewPage"))
            {
                await PopupNavigation.Instance.RemovePageAsync(popUpPage);
            }
        }
        #endregion

        #region Protected Properies

        /// <summary>
        /// BackButtonhandled
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the back button, so the popup stays open.
            return true;
        }

        #endregion
    }
}

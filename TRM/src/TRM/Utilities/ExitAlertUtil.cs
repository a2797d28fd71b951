/*
 * Asks the user to confirm closing the app and, on confirmation, ends it through the platform's
 * IExitApplication service. The prompt is queued onto the main thread because it shows a popup
 * page, and its message depends on whether TraceManager currently holds any traces.
 */
using Xamarin.Forms;

using Fenberio.TraceViewer.Models;
using Common.Localizations;
using Common.DependencyServiceInterfaces;
using Fenberio.TraceViewer.PopupPages;
using Device = Xamarin.Forms.Device;

namespace TRM.Utilities
{
    public static class ExitAlertUtil
    {
        public static void ShowExitAlert()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                CustomAlertData alertConfig;

                // A null Traces collection makes the null-conditional comparison false, so it gets
                // the plain confirmation message; the two configurations differ only in Message.
                if (TraceManager.Current.Traces?.Count > 0)
                {
                    alertConfig = new CustomAlertData()
                    {
                        Title = AppResources.Confirmation,
                        Message = AppResources.MobileCloseConfimationAlternative,
                        ConfirmText = AppResources.Yes,
                        CancelText = AppResources.Cancel,
                        NewEntryText = null,
                        IsDisplayAlert = true
                    };
                }
                else
                {
                    alertConfig = new CustomAlertData()
                    {
                        Title = AppResources.Confirmation,
                        Message = AppResources.MobileCloseConfirmation,
                        ConfirmText = AppResources.Yes,
                        CancelText = AppResources.Cancel,
                        NewEntryText = null,
                        IsDisplayAlert = true
                    };
                }

                var result = await new CustomAlertPageMobile(alertConfig).Show();

                // Show yields a string, and only the exact value "true" exits; any other answer
                // leaves the app running.
                if (result.Equals("true"))
                {
                    var exitApplication = DependencyService.Get<IExitApplication>();
                    exitApplication.ExitApplication();
                }
            });
        }
    }
}

/*
 * Backs the UWP help page by exposing the app name, the current version and a web address read
 * from the WebUrl application resource, and opens that address in the system browser when
 * ApplicationLinkCommand runs.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TRM.ViewModels
{
    public class HelpSettingUWPPageViewModel : BindableBase
    {
        public ICommand ApplicationLinkCommand { get; set; }
        public string ApplicationName => AppInfo.Name;
        public string ApplicationVersion => VersionTracking.CurrentVersion;
        public string ApplicationLink => Application.Current.Resources["WebUrl"].ToString();

        public HelpSettingUWPPageViewModel()
        {
            ApplicationLinkCommand = new DelegateCommand(ApplicationLinkTapped);
        }

        private async void ApplicationLinkTapped()
        {
            await Browser.OpenAsync($@"http://{ApplicationLink}", BrowserLaunchMode.SystemPreferred);
        }
    }
}

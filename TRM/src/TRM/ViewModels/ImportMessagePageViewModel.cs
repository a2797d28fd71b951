/*
 * Handles navigation out of the import-result popup: NavigateToFilePage runs NavigateToFiles,
 * while NavigateToWifiPage and NavigateToMainPage are public tasks for other callers. Each forward
 * navigation first asks PageUtil.CanPopupPageOpen about its target page. It then looks for an open
 * ImportMessagePage popup by its string form and removes it when CanPopupPageOpen reports false
 * for that page.
 */
using Fenberio.TraceViewer.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TRM.Events;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TRM.ViewModels
{
    public class ImportMessagePageViewModel : BindableBase
    {
        private readonly IEventAggregator _EventAggregator;
        private readonly INavigationService _NavigationService;

        public ICommand NavigateToFilePage { get; set; }

        public ImportMessagePageViewModel(IEventAggregator eventAggregator, INavigationService navigationService)
        {
            _EventAggregator = eventAggregator;
            _NavigationService = navigationService;
            NavigateToFilePage = new Command(async () => await NavigateToFiles());
        }

        public async Task NavigateToMainPage()
        {
            // PopAllPopupAsync is called only when at least one popup is on the stack.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopAllPopupAsync();
            }
        }

        public async Task NavigateToWifiPage()
        {
            if (PageUtil.CanPopupPageOpen("WiFiSettingPage"))
            {
                await _NavigationService.NavigateAsync("WiFiSettingPage");
            }

            //if on ImportMessagePage
            var popUpPage = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.FirstOrDefault(w => w.ToString().Contains("ImportMessagePage"));
            // The popup is matched by its ToString text. A null result means no ImportMessagePage
            // is open, so nothing is removed.
            if (popUpPage != null)
            {
                if (!PageUtil.CanPopupPageOpen("ImportMessagePage"))
                {
                    await PopupNavigation.Instance.RemovePageAsync(popUpPage, true);
                }
            }
        }

        public async Task NavigateToFiles()
        {
            if (PageUtil.CanPopupPageOpen("FilesPage"))
            {
                // Both preferences are written before NavigateAsync, so the values are already
                // stored when FilesPage is shown.
                Preferences.Set("AllowTabChange", true);
                Preferences.Set("SelectedTabIndex", 0);
                await _NavigationService.NavigateAsync("FilesPage");
            }
            //if on ImportMessagePage
            var popUpPage = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.FirstOrDefault(w => w.ToString().Contains("ImportMessagePage"));
            if (popUpPage != null)
            {
                // The removal is animated and happens only when CanPopupPageOpen returns false for
                // ImportMessagePage. This check runs whether or not the FilesPage navigation above
                // took place.
                if (!PageUtil.CanPopupPageOpen("ImportMessagePage"))
                {
                    await PopupNavigation.Instance.RemovePageAsync(popUpPage, true);
                }
            }
        }
    }
}

/*
 * Shows the stored import logs and exports them. OnNavigatedTo loads LogUtil.GetLogs into LogList,
 * CloseLogsCommand closes the popup, and DownloadLogsCommand runs SaveLogs. SaveLogs closes the
 * popup, serializes LogList to JSON with Newtonsoft and saves it through ILogFilePickerService,
 * then reports the outcome in a CustomAlertPage. PopUpUtil.DisableClick is the shared flag that
 * blocks a second save while one is running.
 */
using Common.Localizations;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Utilities;
using Newtonsoft.Json;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using TRM.Interfaces;
using Xamarin.Forms;
using Common.DependencyServiceInterfaces;

namespace TRM.ViewModels
{
    public class LogPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        private ObservableCollection<LogDataModel> _LogList = new ObservableCollection<LogDataModel>();
        public ObservableCollection<LogDataModel> LogList
        {
            get { return _LogList; }
            set
            {
                // The setter raises the change even when the same collection is assigned again.
                _LogList = value;
                RaisePropertyChanged(nameof(LogList));
            }
        }

        public ICommand CloseLogsCommand { get; set; }
        public ICommand DownloadLogsCommand { get; set; }


        public LogPageViewModel()
        {
            CloseLogsCommand = new Command(async () => await CloseLogs());
            DownloadLogsCommand = new Command(async () => await SaveLogs());
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
           
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            await InitializeAsync();
        }

        public async Task CloseLogs()
        {
            // The top popup is popped only when CanPopupPageOpen reports false for LogPage.
            if (!PageUtil.CanPopupPageOpen("LogPage"))
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync();
            }
        }

        private async Task SaveLogs()
        {
            // A click that arrives while DisableClick is set is dropped. The flag is cleared again
            // in both result branches below.
            if (PopUpUtil.DisableClick)
                return;

            PopUpUtil.DisableClick = true;

            await CloseLogs();

            // The JSON is built from the whole LogList as InitializeAsync loaded it.
            var jsonFile = JsonConvert.SerializeObject(LogList);

            var savedFile = await DependencyService.Get<ILogFilePickerService>().Save(jsonFile);

            // A null result from Save signals failure and gets the error alert; any other value
            // gets the success alert.
            if (savedFile is null)
            {
                if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                {
                    var customAlertData = new CustomAlertData()
                    {
                        Title = "Log download error",
                        Message = "Log was not downloaded.",
                        CancelText = AppResources.OK,
                        IsMessageBox = true
                    };
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertPage(customAlertData));
                }

                PopUpUtil.DisableClick = false;
            }
            else
            {
                if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                {
                    var customAlertData = new CustomAlertData()
                    {
                        Title = "Log downloaded",
                        Message = "Log was successfully downloaded.",
                        CancelText = AppResources.OK,
                        IsMessageBox = true
                    };
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertPage(customAlertData));
                }

                PopUpUtil.DisableClick = false;
            }
        }

        public async Task InitializeAsync()
        {
            var tempList = await LogUtil.GetLogs();
            // Replacing the collection rather than filling it goes through the setter, which
            // raises the LogList change for bindings.
            LogList = new ObservableCollection<LogDataModel>(tempList);
        }

        public bool DownloadLogs()
        {
            // This produces the same JSON as SaveLogs but writes it through
            // IFileService.SaveToDownloads and returns that bool, with no popups and no
            // DisableClick guard.
            var jsonFile = JsonConvert.SerializeObject(LogList);
            return DependencyService.Get<TRM.Interfaces.IFileService>().SaveToDownloads(jsonFile);
        }
    }
}

/*
 * Drives the import progress popup. Initialize takes the remote trace files from the TdrList
 * navigation parameter, and OnNavigatedTo starts GetRemoteData, which fetches them one at a time
 * over SFTP while updating CopyStatus and StatusPercentage. After the loop it records a log entry
 * and shows a success, failure or interrupted result; for success outside UWP it publishes a toast
 * event instead of a popup. It then closes its own popup. IsCancelled is read on every pass, so
 * once it is set, the remaining downloads, the result and the logging are all skipped.
 */
using Fenberio.TraceViewer.Models;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TRM.Events;
using TRM.PopupPages;
using TRM.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Common.DependencyServiceInterfaces;
using Common.Localizations;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Utilities;
using Device = Xamarin.Forms.Device;

namespace TRM.ViewModels
{
    public class ImportingViewPageViewModel : BindableBase, IInitialize, INavigatedAware, INavigationAware
    {
        private readonly IEventAggregator _EventAggregator;

        public bool IsCancelled { get; set; }
        private string _CopyStatus;
        public string CopyStatus
        {
            get { return _CopyStatus; }
            set
            {
                // Assigning the field first means SetProperty sees an equal value and raises
                // nothing, so the following RaisePropertyChanged is what notifies the binding.
                _CopyStatus = value;
                SetProperty(ref _CopyStatus, value);
                RaisePropertyChanged(nameof(CopyStatus));
            }
        }

        private double _StatusPercentage;
        public double StatusPercentage
        {
            get { return _StatusPercentage; }
            set
            {
                // This uses the same pattern as CopyStatus: the explicit RaisePropertyChanged does
                // the notifying.
                _StatusPercentage = value;
                SetProperty(ref _StatusPercentage, value);
                RaisePropertyChanged(nameof(StatusPercentage));
            }
        }

        private ObservableCollection<RemoteTraceInfo> _TdrFilesToDownload;
        public ObservableCollection<RemoteTraceInfo> TdrFilesToDownload
        {
            get { return _TdrFilesToDownload; }
            set
            {
                SetProperty(ref _TdrFilesToDownload, value);
            }
        }

        private System.Drawing.Color _ProgressBackgroundColor;
        public System.Drawing.Color ProgressBackgroundColor
        {
            get { return _ProgressBackgroundColor; }
            set
            {
                SetProperty(ref _ProgressBackgroundColor, value);
            }
        }

        private string _DownloadLocation;

        public string DownloadLocation
        {
            get { return _DownloadLocation; }
            set
            {
                SetProperty(ref _DownloadLocation, value);
            }
        }


        public ImportingViewPageViewModel(IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;

           
        }

        /// <summary>
        /// This is the handler given to the UWP success ImportMessagePage. It opens the folder in
        /// _DownloadLocation when one was set, then pops the top popup either way.
        /// </summary>
        private async void CustomClicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_DownloadLocation))
            {
                DependencyService.Get<ITraceFilePickerService>().OpenFolder(_DownloadLocation);
            }

            await Application.Current.MainPage.Navigation.PopPopupAsync(true);
        }

        private async Task GetRemoteData()
        {
            // The log entry is built up across the whole run, but LogUtil.AddLog stores it only on
            // the non-cancelled path at the end.
            var logModel = new LogDataModel();
            logModel.LogTitle = "Import File Status";
            logModel.LogDate = DateTime.Now;
            var logs = new System.Collections.Generic.List<Fenberio.TraceViewer.DbModels.Logs>();
            int importcount = 0;
            string response = string.Empty;
            var networkInfo = TRM.Utilities.NetworkUtil.GetNetworkInfo();
            
            // If the temp files cannot be deleted, the method returns at once, with no download,
            // no popup and no log entry.
            var deletedTempFiles = await DependencyService.Get<ITraceFilePickerService>().DeleteTempFiles();
            if (!deletedTempFiles)
            {
                return;
            }
            // A null network info, SSID or password logs an error and leaves importcount at 0. An
            // empty HostAddress skips the loop without logging anything.
            if (networkInfo != null && networkInfo.SSID != null && networkInfo.Password != null)
            {
                var hostAddress = Preferences.Get("HostAddress", string.Empty);
                if (!string.IsNullOrEmpty(hostAddress))
                {
                    double percentage = 0.0f;
                    for (int i = 0; i < TdrFilesToDownload.Count; i++)
                    {
                        if (!IsCancelled)
                        {
                            // For 4 files, the pass with i = 1 shows 2/4 and computes 0.5.
                            // StatusPercentage is only set after that file's download finishes, so
                            // the bar trails the counter.
                            CopyStatus = (i + 1) + "/" + TdrFilesToDownload.Count;
                            percentage = (i + 1.0f) / TdrFilesToDownload.Count;

                            // The lambda reads i, but awaiting Task.Run before the loop advances
                            // keeps i at the current index while the download runs off the UI
                            // thread.
                            await Task.Run(async () =>
                            {
                                response = await TRM.Utilities.NetworkUtil.GetSftpFiles(hostAddress, "sftp", networkInfo.Password, TdrFilesToDownload[i]);
                                // importcount counts each call whose response is not the empty
                                // string. response keeps the last call's value, which becomes the
                                // download location off UWP.
                                if (response != string.Empty)
                                {
                                    importcount++;
                                }
                            });

                            StatusPercentage = percentage;
                        }
                        else
                        {
                            // Once cancelled, each remaining index adds another Canceled by user
                            // entry instead of downloading; the loop runs to its end.
                            logs.Add(new Logs { Key = "Error:", Value = "Canceled by user.", StatusId = 401 });
                        }
                    }
                }
            }
            else
            {
                logs.Add(new Logs { Key = "Error:", Value = "Network Info is null.", StatusId = 401 });
            }
            if (!IsCancelled)
            {
                // On UWP the location comes from NetworkUtil.MoveFile; elsewhere it is the last
                // SFTP response.
                if (Device.RuntimePlatform == Device.UWP)
                {
                    _DownloadLocation = await TRM.Utilities.NetworkUtil.MoveFile();
                }
                else
                {
                    _DownloadLocation = response;

                }

                if (PageUtil.CanPopupPageOpen("ImportMessage"))
                {
                    // Importing every file counts as success, and an empty list lands here too
                    // because 0 equals 0. Zero imports out of a nonzero count is reported as
                    // unsuccessful, and anything in between, such as 2 of 5, as interrupted.
                    if (importcount == TdrFilesToDownload.Count)
                    {
                        logs.Add(new Logs { Key = "Status:", Value = AppResources.ImportSuccessful, StatusId = 200 });
                        logs.Add(new Logs { Key = "Number of Files imported:", Value = importcount.ToString(), StatusId = 500 });

                        // On UWP the success popup gets AppResources.Explore and CustomClicked;
                        // other platforms publish ToastShowEvent instead.
                        if (Device.RuntimePlatform == Device.UWP)
                        {
                            await Application.Current.MainPage.Navigation.PushPopupAsync(new ImportMessagePage(AppResources.ImportSuccessful, true, AppResources.Explore, AppResources.Close, true, CustomClicked));
                        }
                        else
                        {
                            PublishSuccessfulToastEvent();
                        }
                    }
                    else if (importcount == 0)
                    {
                        logs.Add(new Logs { Key = "Status:", Value = AppResources.ImportUnsuccessful, StatusId = 401 });
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new ImportMessagePage(AppResources.ImportUnsuccessful, false, null, AppResources.Close));
                    }
                    else
                    {
                        logs.Add(new Logs { Key = "Status:", Value = "Import Interrupted", StatusId = 401 });
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new ImportMessagePage(AppResources.ImportInterrupted, false, null, AppResources.Close));
                    }
                }
                
                //if on ImportingViewPage
                var popUpPage = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.FirstOrDefault(w => w.ToString().Contains("ImportingViewPage"));
                // The popup found by its ImportingViewPage string form is removed, animated, when
                // CanPopupPageOpen reports false for that page.
                if (popUpPage != null)
                {
                    if (!PageUtil.CanPopupPageOpen("ImportingViewPage"))
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popUpPage, true);
                    }
                }

                CustomAlertPage.AllowExitPopUp = true;
                logModel.Logs = logs;
                LogUtil.AddLog(logModel);
            }
        }

        public void Initialize(INavigationParameters parameters)
        {
            // GetRemoteData loops over this collection, so it has to be set before OnNavigatedTo
            // runs.
            TdrFilesToDownload = parameters.GetValue<ObservableCollection<RemoteTraceInfo>>("TdrList");
        }

        public void PublishSuccessfulToastEvent()
        {
            // Publishes ShowSuccessfulToast through the injected aggregator; this takes the place
            // of the success popup outside UWP.
            _EventAggregator.GetEvent<ToastShowEvent>().Publish(new ToastShowEventData()
            {
                ShowSuccessfulToast = true
            });
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// This is async void, so the navigation call does not wait for the download run to finish.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            await GetRemoteData();
        }
    }
}

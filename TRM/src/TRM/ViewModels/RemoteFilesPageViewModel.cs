/*
 * Backs a page that lists trace files held on a remote device reached over Wi-Fi, and lets the
 * user select, sort, import or open them. Connection changes arrive through navigation and the
 * Wi-Fi change event. On Android and iOS the list comes from PopulateData after an SFTP check; on
 * UWP and macOS it is passed in as a navigation parameter. The Checked flag on each
 * RemoteTraceInfo is the shared selection state, so derived properties are re-raised by hand after
 * it changes. Opening a file downloads its JSON, parses it into a trace, compares its Vp with the
 * project and publishes app-wide events.
 */
using Common;
using Common.GlobalFlags;
using Common.Localizations;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Events;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Utilities;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TRM.Events;
using TRM.Models;
using TRM.PopupPages;
using TRM.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;

namespace TRM.ViewModels
{

	/// <summary>
	/// Implements INavigationAware so that OnNavigatedTo can read the stored connection flag and
	/// load the file list each time the page is shown.
	/// </summary>
	public class RemoteFilesPageViewModel : BindableBase, INavigationAware
	{
		#region private fields

		/// <summary>
		/// Used in both directions: it subscribes to Wi-Fi change and toast events, and it
		/// publishes trace, Vp, menu and (from PopulateData) Wi-Fi change events.
		/// </summary>
		private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Navigates to ImportingViewPage for imports and to NavigationPage/WiFiSettingPage for
        /// connection settings.
        /// </summary>
        private readonly INavigationService _NavigationService;

        /// <summary>
        /// Backs the header "check all" state that SelectAllData and CheckAllData keep in step with
        /// the per-file Checked flags.
        /// </summary>
        private bool _IsChecked;
        private bool _IsAllChecked;
        /// <summary>
        /// Backs IsBusy, which also feeds ShowFilesHeading and is re-raised with
        /// ShowNotConnectedStatus.
        /// </summary>
        private bool _IsBusy;
        private bool _IsConnected;
        private bool _ShowPasswordError;
        private bool _ShowNotConnectedStatus;
        private bool _ShowEmptyFilesStatus;
        private bool _ShowSelectAll;
        private bool _IsAllFilesSelected;
        private bool _ShowToastMessage;
        /// <summary>
        /// Backing fields that only the setters below compare and assign; the getters compute their
        /// values from Traces.
        /// </summary>
        private bool _IsFilesImportableDesktop;
        private bool _IsFilesOpenableDesktop;

        /// <summary>
        /// Starts as an empty collection, so the Traces getter is non-null from construction;
        /// sorting and fetching replace it rather than mutating it.
        /// </summary>
        private ObservableCollection<RemoteTraceInfo> _Traces = new ObservableCollection<RemoteTraceInfo>();
        #endregion

        #region Public Properties

        /// <summary>
        /// Not assigned in this class; OpenFile, ReadFile and VpsDontMatch call PopPopupAsync on
        /// it, so the page has to set it before a file is opened.
        /// </summary>
        public INavigation Navigation { get; set; }

        public ICommand TapSelectFile { get; set; }

        public ICommand TapFileCommand { get; set; }

        public ICommand TapSelectAllFile { get; set; }

        public ICommand TapOptionSort { get; set; }

        public ICommand OpenCommand { get; set; }

        public ICommand TapFileOption { get; set; }

        public ICommand NavigateToWiFi { get; set; }

        public ICommand CloseSelectAllCommand { get; set; }

        public ICommand ClearSelectAllCommand { get; set; }

        public ICommand RemoteImportCommand { get; set; }

        public ICommand ImportUwpCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        public ICommand TapCommandOpen { get; set; }

        /// <summary>
        /// ARGB with alpha 40 out of 255, so the header tint is mostly transparent over whatever
        /// lies beneath it.
        /// </summary>
        public System.Drawing.Color HeaderColor { get; set; } = System.Drawing.Color.FromArgb(40, 234, 69, 18);

        public ObservableCollection<RemoteTraceInfo> Traces
        {
            get
            {
                return _Traces;
            }

            // The setter raises a change because SortFiles and PopulateData swap in a new
            // collection; without this, bindings would keep showing the old one.
            set
            {
                _Traces = value;
                RaisePropertyChanged(nameof(Traces));
            }
        }

        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }

            set
            {
                _IsChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public bool IsAllChecked
        {
            get
            {
                return _IsAllChecked;
            }

            // After notifying, the setter pushes the new value into every file through
            // SelectAllData, so ticking the header box selects or clears the list.
            set
            {
                _IsAllChecked = value;
                RaisePropertyChanged(nameof(IsAllChecked));
                SelectAllData(_IsAllChecked);
            }
        }

        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }

            // ShowFilesHeading is computed from IsBusy, so both are re-raised here;
            // ShowNotConnectedStatus is raised too so the status and heading refresh together.
            set
            {
                _IsBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
                RaisePropertyChanged(nameof(ShowNotConnectedStatus));
                RaisePropertyChanged(nameof(ShowFilesHeading));
            }
        }

        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }

            // The equality guard skips redundant notifications; IsSortAndCheckVisible is re-raised
            // because it is derived from this value.
            set
            {
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    RaisePropertyChanged(nameof(IsConnected));
                    RaisePropertyChanged(nameof(IsSortAndCheckVisible));
                }
            }
        }

        public bool ShowPasswordError
        {
            get
            {
                return _ShowPasswordError;
            }

            set
            {
                SetProperty(ref _ShowPasswordError, value);
            }
        }

        public bool ShowNotConnectedStatus
        {
            get
            {
                return _ShowNotConnectedStatus;
            }

            // When the status flips, every checked file is unchecked before the new value is
            // stored, so a selection never carries across a connect or disconnect.
            set
            {
                if (_ShowNotConnectedStatus != value)
                {
                    foreach (var item in Traces.Where(x => x.Checked))
                    {
                        item.Checked = false;
                    }

                    _ShowNotConnectedStatus = value;
                    RaisePropertyChanged(nameof(ShowNotConnectedStatus));
                    RaisePropertyChanged(nameof(ShowFilesHeading));
                    // IsFilesImportableDesktop counts checked files, and the loop above may have
                    // just cleared them, so it is refreshed as well.
                    RaisePropertyChanged(nameof(IsFilesImportableDesktop));
                }
            }
        }

        public bool ShowEmptyFilesStatus
        {
            get
            {
                return _ShowEmptyFilesStatus;
            }

            set
            {
                // Guarded like IsConnected; the sort and check controls hide while the empty-list
                // message shows.
                if (_ShowEmptyFilesStatus != value)
                {
                    _ShowEmptyFilesStatus = value;
                    RaisePropertyChanged(nameof(ShowEmptyFilesStatus));
                    RaisePropertyChanged(nameof(IsSortAndCheckVisible));
                }
            }
        }

        /// <summary>
        /// True only when connected and the list is not reported empty; for example, connected with
        /// no files gives false.
        /// </summary>
        public bool IsSortAndCheckVisible
        {
            get
            {
                if (IsConnected && !ShowEmptyFilesStatus)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Hidden while the not-connected message or the busy state is showing; both setters
        /// re-raise it.
        /// </summary>
        public bool ShowFilesHeading
        {
            get
            {
                return !(ShowNotConnectedStatus || IsBusy);
            }
        }

        public bool ShowSelectAll
        {
            get
            {
                return _ShowSelectAll;
            }

            // Entering or leaving selection mode also flips HideSelectAll and may change whether
            // the selection icons show.
            set
            {
                SetProperty(ref _ShowSelectAll, value);
                RaisePropertyChanged(nameof(HideSelectAll));
                RaisePropertyChanged(nameof(ShowSelectedNavbarIcons));
            }
        }

        /// <summary>
        /// Needs selection mode plus at least one checked file. Toggling Checked does not raise
        /// this property, so SelectFile, ClearSelectAll, OpenFile and FileIsSelected raise it by
        /// hand.
        /// </summary>
        public bool ShowSelectedNavbarIcons
        {
            get
            {
                if (ShowSelectAll)
                {
                    return Traces.Any(x => x.Checked);
                }
                else
                {
                    return false;
                }
            }
        }
        
        public bool HideSelectAll
        {
            get
            {
                return !ShowSelectAll;
            }
        }

        public bool IsAllFilesSelected
        {
            get
            {
                return _IsAllFilesSelected;
            }

            set
            {
                SetProperty(ref _IsAllFilesSelected, value);
                RaisePropertyChanged(nameof(SelectAllIcon));
            }
        }

        /// <summary>
        /// Picks one of two icon-font glyphs depending on IsAllFilesSelected; the
        /// IsAllFilesSelected setter re-raises this property.
        /// </summary>
        public string SelectAllIcon
        {
            get
            {
                return !IsAllFilesSelected ? "\uf131" : "\uf132";
            }
        }

        /// <summary>
        /// Looked up in the application resources on every read rather than cached.
        /// </summary>
        public Xamarin.Forms.Color SelectAllIconColor
        {
            get
            {
                return (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["SecondryColor"];
            }
        }

        /// <summary>
        /// Stored host for downloads; it is empty when unset, and GetJsonFromDevice then skips the
        /// download.
        /// </summary>
        private string HostAddress
        {
            get
            {
                return Preferences.Get("HostAddress", string.Empty);
            }
        }

        /// <summary>
        /// Counted on every read and never raised on its own, so SelectAllData and CheckAllData
        /// raise it before comparing it with the list size.
        /// </summary>
        public int CheckedCount
        {
            get
            {
                return Traces.Count(t => t.Checked);
            }
        }

        /// <summary>
        /// Each read calls NetworkUtil afresh, so two reads in one method can see different network
        /// states.
        /// </summary>
        private NetworkInfo NetInfo
        {
            get
            {
                return NetworkUtil.GetNetworkInfo();
            }
        }


        public bool ShowToastMessage
        {
            get
            {
                return _ShowToastMessage;
            }

            set
            {
                _ShowToastMessage = value;
                RaisePropertyChanged(nameof(ShowToastMessage));
            }
        }

        /// <summary>
        /// Guard against re-entry, shared by ImportRemoteFiles, SelectOptionFile and OpenFile. Each
        /// of them returns at once while it is false, sets it false on entry and sets it back to
        /// true before it returns normally.
        /// </summary>
        private bool _AllowAction = true;
        public bool AllowAction
        {
            get
            {
                return _AllowAction;
            }

            set
            {
                SetProperty(ref _AllowAction, value);
            }
        }

        public bool IsFilesImportableDesktop
        {
            get
            {
                // Non-null Traces with at least one checked file gives true; a null Traces yields
                // null > 0, which is false.
                return Traces?.Count(x => x.Checked) > 0;
            }

            set
            {
                if (_IsFilesImportableDesktop != value)
                {
                    _IsFilesImportableDesktop = value;
                    RaisePropertyChanged(nameof(IsFilesImportableDesktop));
                }
            }
        }

        public bool IsFilesOpenableDesktop
        {
            get
            {
                // True for exactly one checked file; two checked files, or a null Traces, give
                // false.
                return Traces?.Count(x => x.Checked) == 1;
            }

            set
            {
                if (_IsFilesOpenableDesktop != value)
                {
                    _IsFilesOpenableDesktop = value;
                    RaisePropertyChanged(nameof(IsFilesOpenableDesktop));
                }
            }
        }

        public string SortByOption
        {
            get
            {
                // The default key matches the "sortbydatedescending" case in SortFiles, so lists
                // sort newest first until the user picks another order.
                return Preferences.Get("SortBy", "sortbydatedescending");
            }
        }

        /// <summary>
        /// Plain auto-properties on the view model itself; setting them raises no change
        /// notification.
        /// </summary>
        public string Name { get; set; }

        public string ModifiedDate { get; set; }

        public string Size { get; set; }

        public bool Checked { get; set; }
        #endregion

        #region Constructors
		/// <summary>
		/// Commands that take a RemoteTraceInfo parameter (TapSelectFile, TapFileCommand,
		/// TapFileOption and TapCommandOpen) receive the bound list item. The async methods are
		/// wrapped in async lambdas so that Command can invoke them.
		/// </summary>
		public RemoteFilesPageViewModel(IEventAggregator eventAggregator, INavigationService navigationService)
        {
            _EventAggregator = eventAggregator;
            _NavigationService = navigationService;

            // Wi-Fi state changes from anywhere in the app, including PopulateData in this class,
            // are routed to WifiChangeRequest; the toast event drives ShowToastMessage.
            _EventAggregator.GetEvent<WifiChangeRequestEvent>().Subscribe(WifiChangeRequest);
            _EventAggregator.GetEvent<ToastShowEvent>().Subscribe(ShowToast);
            TapSelectFile = new Command<RemoteTraceInfo>(SelectFile);
            TapSelectAllFile = new Command(SelectAllFile);
            OpenCommand = new Command(FileOpen);
            TapFileCommand = new Command<RemoteTraceInfo>(FileTapped);
            TapOptionSort = new Command(async () => await SelectOptionSort());
            TapFileOption = new Command<RemoteTraceInfo>(SelectOptionFile);
            NavigateToWiFi = new Command(async () => await NavigateWiFi());
            CloseSelectAllCommand = new Command(CloseSelectAll);
            ClearSelectAllCommand = new Command(ClearSelectAll);
            RemoteImportCommand = new Command(async () => await ImportRemoteFiles());
            ImportUwpCommand = new Command(async () => await ShowProgressBar());
            CloseCommand = new Command(async () => await CloseRemoteFiles());
            TapCommandOpen = new Command<RemoteTraceInfo>(async (obj) => await OpenFile(obj));
        }

        #endregion

        /// <summary>
        /// Imports the checked files by navigating to ImportingViewPage, then clears the selection.
        /// It is guarded by AllowAction and writes one log entry whether or not the permission is
        /// granted.
        /// </summary>
        public async Task ImportRemoteFiles()
        {
            if (!AllowAction)
            {
                return;
            }

            AllowAction = false;

            // Storage-write permission is requested before anything else; any status other than
            // Granted takes the alert branch, and no import happens.
            PermissionStatus status = await Permissions.RequestAsync<Permissions.StorageWrite>();
            var logModel = new LogDataModel();
            logModel.LogTitle = "Import Remote Files";
            logModel.LogDate = DateTime.Now;
            var logs = new List<Logs>();

            if (status == PermissionStatus.Granted)
            {
                // This query is lazy. It runs when Any is called and again when the list is copied
                // for the navigation parameter, which happens before the loop below unchecks
                // everything; in the other order the importer would get an empty list.
                var selectedData = Traces.Where(x => x.Checked);
    
                // An import starts only when something is checked and the page is still connected;
                // otherwise the code goes straight to clearing the selection.
                if (selectedData.Any() && IsConnected)
                {
                    ClsGlobalFlags.controlPopBackFlag = true;

                    if (PageUtil.CanPopupPageOpen("ImportingViewPage"))
                    {
                        var navParams = new NavigationParameters();
                        navParams.Add("TdrList", new ObservableCollection<RemoteTraceInfo>(selectedData));

                        await _NavigationService.NavigateAsync("ImportingViewPage", navParams);
                    }

                    // The one-second pause after navigating comes before the selection is cleared
                    // below.
                    await Task.Delay(1000);
                }
                
                // Runs whether or not an import started, so every exit from the granted branch
                // leaves no file checked and selection mode closed.
                foreach (var item in Traces)
                {
                    item.Checked = false;
                }

                IsAllFilesSelected = false;
                ShowSelectAll = false;

                // A disconnect found here empties the list and shows the not-connected message
                // instead of a stale list.
                if(!IsConnected)
                {
                    Traces.Clear();
                    ShowNotConnectedStatus = true;
                }
            }
            else
            {
                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                {
                    var customAlert = new CustomAlertPageMobile(new CustomAlertData()
                    {
                        Title = AppResources.StoragePermission,
                        Message = AppResources.StoragePermissionSaveMessage,
                        ConfirmText = null,
                        CancelText = AppResources.OK,
                        NewEntryText = null,
                        IsDisplayAlert = true
                    });

                    await customAlert.Show();

                    // The permission error is logged only when the alert could be opened;
                    // otherwise the log entry carries an empty list.
                    logs.Add(new Logs()
                    {
                        Key = "Error:",
                        Value = "Storage Permission is needed.",
                        StatusId = 401
                    });
                }
            }

            // The log is written on both branches, and AllowAction is restored last so another
            // action can start.
            logModel.Logs = logs;
            LogUtil.AddLog(logModel);
            AllowAction = true;
        }

        /// <summary>
        /// Clears every check but stays in selection mode, unlike CloseSelectAll. When all files
        /// are checked, SelectAllData(false) clears them and also resets IsChecked; otherwise each
        /// file is unchecked directly.
        /// </summary>
        private void ClearSelectAll()
        {
            if (IsAllFilesSelected)
            {
                SelectAllData(false);
            }
            else
            {
                foreach (var item in Traces)
                {
                    item.Checked = false;
                }
            }

            IsAllFilesSelected = false;
            // Unchecking files does not raise this derived property, so it is raised here for the
            // navbar icons.
            RaisePropertyChanged(nameof(ShowSelectedNavbarIcons));
        }

        /// <summary>
        /// Leaves selection mode first, then clears the checks the same way ClearSelectAll does.
        /// IsAllFilesSelected is not reset here.
        /// </summary>
        public void CloseSelectAll()
        {
            ShowSelectAll = false;

            if (IsAllFilesSelected)
            {
                SelectAllData(false);
            }
            else
            {
                foreach (var item in Traces)
                {
                    item.Checked = false;
                }
            }
        }

        /// <summary>
        /// Per-file option menu, run as an async void command handler. The tapped file is checked
        /// while the menu is open so that PerformAction, which works on checked files, acts on it.
        /// </summary>
        private async void SelectOptionFile(RemoteTraceInfo obj)
        {
            if (!AllowAction)
            {
                return;
            }

            AllowAction = false;

            var popup = new CustomFilterPage(new CustomFilterInfo()
            {
                IsExportable = true,
                IsOpenable = true
            });

            // For example, with nothing else checked, choosing "open" makes this file the first
            // checked item, and OpenFile receives it.
            obj.Checked = true;

            if (PageUtil.CanPopupPageOpen("CustomFilterPage"))
            {
                var result = await popup.Show();
                // "false" is the dismissed result. AllowAction is set true before PerformAction
                // because OpenFile and ImportRemoteFiles check it and would otherwise return at
                // once.
                if (result != "false")
                {
                    AllowAction = true;
                    await PerformAction(result);
                }
            }

            // The temporary check is removed whatever happened in the menu, and the guard is
            // released.
            obj.Checked = false;
            AllowAction = true;
        }

        /// <summary>
        /// Opens the single checked file. With traces already in the project, the user chooses
        /// whether to add to the existing project or start a new one; with none, a new project
        /// starts straight away.
        /// </summary>
        private async void FileOpen()
        { 
            if (Traces?.Count(x => x.Checked) == 1)
            {
                if (ProjectManager.Current.Project != null && TraceManager.Current.Traces?.Count > 0)
                {
                    if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                    {
                        // Display message box asking if they would like to open this file to existing project, or new project or cancel the action
                        var result = await new CustomAlertPage(new CustomAlertData()
                        {
                            Title = AppResources.OpenTDRFile.Replace(@"\n", " "),
                            Message = "Would you like to add the file in an existing project?",
                            IsTripleBtnAlert = true,
                            IsConfirmBtnVisible = true,
                            ConfirmText = "Add",
                            SecondaryConfirmText = "Create New",
                            CancelText = AppResources.Cancel,
                        }).Show();

                        // "newproject" needs a second confirmation before the current project is
                        // discarded; "existingproject" loads into the current one, and any other
                        // result, such as cancel, does nothing.
                        if (result.ToString() == "newproject")
                        {
                            if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                            {
                                var res = await new CustomAlertPage(new CustomAlertData()
                                {
                                    Title = AppResources.Confirmation,
                                    Message = AppResources.CreateNewFile,
                                    IsConfirmBtnVisible = true
                                }).Show();

                                // If alert box is confirmed
                                if (res == "true")
                                {
                                    // The project is reset before OpenFile, so the Vp comparison
                                    // in ReadFile sees no loaded traces and the file becomes the
                                    // first trace of the new project.
                                    NewProject();

                                    // The checked file is looked up again after the dialogs, then
                                    // unchecked once OpenFile has finished.
                                    var selectedFile = Traces.FirstOrDefault(x => x.Checked);

                                    await OpenFile(selectedFile);

                                    selectedFile.Checked = false;
                                }
                            }
                        }
                        else if (result.ToString() == "existingproject")
                        {
                            var selectedFile = Traces.FirstOrDefault(x => x.Checked);

                            await OpenFile(selectedFile);

                            selectedFile.Checked = false;
                        }
                    }

                    // This return ends the method after the dialog whatever the choice, so the
                    // code below runs only when there is no project or it has no traces.
                    return;
                }

                NewProject();

                var file = Traces.FirstOrDefault(x => x.Checked);

                await OpenFile(file);

                file.Checked = false;
            }
        }

        /// <summary>
        /// Downloads one file's JSON and hands it to ReadFile. UWP opens it directly. Other
        /// platforms run on the main thread, and in selection mode a tap toggles the file's check
        /// instead of opening it.
        /// </summary>
        private async Task OpenFile(RemoteTraceInfo obj)
        {
            if (Device.RuntimePlatform == "UWP")
            {
                if (!AllowAction)
                {
                    return;
                }

                AllowAction = false;

                if (PageUtil.CanPopupPageOpen("ProgressBarPage"))
                {
                    await PopupNavigation.Instance.PushAsync(new ProgressBarPage(AppResources.Loading));
                }

                // On UWP the download runs synchronously on the calling thread while the progress
                // popup is shown.
                string json = GetJsonFromDevice(obj);

                // An empty result means the download returned nothing: the progress popup is
                // popped and an error alert follows.
                if (string.IsNullOrWhiteSpace(json))
                {
                    //Hide the Progress bar
                    await Navigation.PopPopupAsync();

                    if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                    {
                        var customAlert = new CustomAlertData()
                        {
                            Title = AppResources.LoadError,
                            Message = AppResources.UnableToOpenFile,
                            CancelText = AppResources.OK,
                            IsMessageBox = true
                        };

                        await PopupNavigation.Instance.PushAsync(new CustomAlertPage(customAlert));
                    }
                }
                else
                {
                    // The file name is stored before parsing, so it is recorded even if ReadFile
                    // then rejects the file.
                    Preferences.Set("LastFileName", obj.Name);

                    await ReadFile(json);
                }

                AllowAction = true;
            }
            else
            {
                if (!AllowAction)
                {
                    return;
                }

                AllowAction = false;

                // Taken before switching threads; it is a nullable int, so a null Traces makes the
                // comparisons below false and the open path is taken.
                var selectedItemCount = Traces?.Count(x => x.Checked);

                // The body runs on the main thread, as it sets bound properties and pushes popups;
                // only the download runs on a worker thread.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    // In selection mode a tap toggles the file. For example, with one file
                    // checked, tapping it unchecks it, so all checks are cleared and selection
                    // mode closes.
                    if (selectedItemCount > 0 && ShowSelectAll)
                    {
                        obj.Checked = !obj.Checked;

                        if (selectedItemCount == 1 && !obj.Checked)
                        {
                            foreach (var item in Traces)
                            {
                                item.Checked = false;
                            }

                            ShowSelectAll = false;
                        }

                        // Recomputed after the toggle: 3 of 3 checked gives true, 2 of 3 gives
                        // false.
                        IsAllFilesSelected = Traces?.Count(w => w.Checked) == Traces?.Count();

                        RaisePropertyChanged(nameof(ShowSelectedNavbarIcons));

                        AllowAction = true;
                    }
                    else
                    {
                        // The new-or-existing choice is offered only when traces are already
                        // loaded; otherwise the download starts straight away.
                        if (TraceManager.Current.Traces.Any())
                        {
                            var popup = new CustomFilterPage(new CustomFilterInfo()
                            {
                                IsOpenableNewProject = true,
                                IsOpenableExistingProject = true
                            });

                            if (PageUtil.CanPopupPageOpen("CustomFilterPage"))
                            {
                                string returned = await popup.Show();
                                // A new project needs confirmation only when the current project
                                // holds traces; otherwise it is reset at once.
                                if (returned == "newproject")
                                {
                                    // Clear the TRC and assign app in new project state
                                    if ((ProjectManager.Current.Project != null && TraceManager.Current.Traces?.Count > 0))
                                    {
                                        // The stored Vp preference is cleared once the user
                                        // confirms a new project.
                                        if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                                        {
                                            var customAlert = new CustomAlertPageMobile(new CustomAlertData()
                                            {
                                                Title = AppResources.NewFile,
                                                Message = AppResources.CreateNewFile,
                                                ConfirmText = AppResources.Yes,
                                                CancelText = AppResources.Cancel,
                                                NewEntryText = null,
                                                IsDisplayAlert = true
                                            }, true);

                                            if ((await customAlert.Show()).Equals("true"))
                                            {
                                                Preferences.Set("Vp", string.Empty);
                                                TraceManager.DisplayVp = string.Empty;
                                                ProjectManager.NewProject();
                                            }
                                            else
                                            {
                                                AllowAction = true;
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            AllowAction = true;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        TraceManager.DisplayVp = string.Empty;
                                        ProjectManager.NewProject();
                                    }
                                }

                                // "false" is a cancel. Any other value, such as an
                                // existing-project choice, falls through and loads into the
                                // current project.
                                if (returned == "false")
                                {
                                    AllowAction = true;
                                    return;
                                }
                            }
                        }

                        //Show ProgressBar until the file open and auto hide
                        await PopupNavigation.Instance.PushAsync(new ProgressBarPage(AppResources.Loading));

                        string json = await Task.Run(() => GetJsonFromDevice(obj));

                        if (string.IsNullOrWhiteSpace(json))
                        {
                            //Hide the Progress bar
                            await Navigation.PopPopupAsync();

                            // An empty download while still connected is reported as an error. If
                            // the connection has dropped, the list is cleared and the
                            // not-connected message shown instead.
                            if (IsConnected)
                            {
                                // Show Error Alert Box
                                var errorAlertBox = new CustomAlertPageMobile(new CustomAlertData()
                                {
                                    Title = AppResources.LoadError,
                                    Message = AppResources.UnableToOpenFile,
                                    ConfirmText = null,
                                    CancelText = AppResources.OK,
                                    NewEntryText = null,
                                    IsDisplayAlert = true
                                });

                                // The guard is released before the alert is awaited, so the user
                                // can act again while the alert is open.
                                AllowAction = true;
                                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                                {
                                    await errorAlertBox.Show();
                                }
                            }
                            else
                            {
                                Traces.Clear();
                                ShowNotConnectedStatus = true;
                            }
                        }
                        else
                        {
                            Preferences.Set("LastFileName", obj.Name);

                            await ReadFile(json);
                        }

                        // Reached after both the success and the failure paths of the download, so
                        // the guard is always released here.
                        AllowAction = true;
                    }
                });
            }
        }

        /// <summary>
        /// Requests location permission (the log title ties it to Wi-Fi) and, when granted with
        /// location services on, opens the Wi-Fi settings page. Each failure path logs its reason
        /// and explains how to enable location; an exception only writes a log.
        /// </summary>
        public async Task NavigateWiFi()
        {
            if (PageUtil.CanPopupPageOpen("WiFiSettingPage"))
            {
                try
                {
                    var logModel = new LogDataModel();

                    logModel.LogTitle = "Location Permission for Wi-Fi";
                    logModel.LogDate = DateTime.Now;
                    var logs = new List<Logs>();

                    // The three outcomes are handled in turn: Granted, Disabled, and everything
                    // else, with Denied handled inside the last.
                    var status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                    if (status == PermissionStatus.Granted)
                    {
                        // Permission alone is not enough; when the GPS service reports location
                        // turned off, the user is asked to allow it, and confirming opens the
                        // system settings.
                        if (DependencyService.Get<Common.DependencyServiceInterfaces.IGpsService>().GpsStatus())
                        {
                            // The current connection flag is stored under the same key that
                            // OnNavigatedTo reads when the user comes back to this page.
                            Preferences.Set("IsConnected", IsConnected);
                            await ShowWifiSetting();
                        }
                        else
                        {
                            logs.Add(new Logs
                            {
                                Key = "Error:",
                                Value = "Location is turned off.",
                                StatusId = 401
                            });

                            logModel.Logs = logs;
                            LogUtil.AddLog(logModel);

                            // Android gets a one-line request naming the app; other platforms get
                            // numbered steps built from resource strings.
                            var popup = new CustomAlertData()
                            {
                                Title = AppResources.LocationPermission,
                                Message = Device.RuntimePlatform == "Android" ? AppResources.Allow + ' ' + AppInfo.Name + ' ' + AppResources.LocationAllow : "1. " + AppResources.OpenSetting + "\n" + "2. " + AppResources.SelectPrivacy + "\n" + "3. " + AppResources.SelectLocationServices + "\n" + "4. " + AppResources.TurnOnLocationServices,
                                ConfirmText = AppResources.Allow,
                                CancelText = AppResources.DontAllow,
                                NewEntryText = null,
                                IsDisplayAlert = true
                            };

                            var customAlert = new CustomAlertPageMobile(popup, true);

                            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                            {
                                if ((await customAlert.Show()).Equals("true"))
                                {
                                    DependencyService.Get<Common.DependencyServiceInterfaces.IGpsService>().OpenSettings();
                                }
                            }
                        }
                    }
                    else if (status == PermissionStatus.Disabled)
                    {
                        logs.Add(new Logs
                        {
                            Key = "Error:",
                            Value = "Location permission is disabled.",
                            StatusId = 401
                        });

                        logModel.Logs = logs;
                        LogUtil.AddLog(logModel);

                        var popup = new CustomAlertData()
                        {
                            Title = AppResources.LocationPermission,
                            Message = Device.RuntimePlatform == "Android" ? AppResources.Allow + ' ' + AppInfo.Name + ' ' + AppResources.LocationAllow : "1. " + AppResources.OpenSetting + "\n" + "2. " + AppResources.SelectPrivacy + "\n" + "3. " + AppResources.SelectLocationServices + "\n" + "4. " + AppResources.TurnOnLocationServices,
                            ConfirmText = AppResources.OK,
                            CancelText = AppResources.Cancel,
                            NewEntryText = null,
                            IsDisplayAlert = true
                        };

                        var customAlert = new CustomAlertPageMobile(popup, true);

                        if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                        {
                            if ((await customAlert.Show()).Equals("true"))
                            {
                                DependencyService.Get<Common.DependencyServiceInterfaces.IGpsService>().OpenSettings();
                            }
                        }
                    }
                    else
                    {

                        PopUpUtil.DisableClick = false;
                        // Denied shows a fixed message. Any other status, for example Restricted,
                        // is appended directly to the log text, giving "Location permission is
                        // needed.Restricted".
                        if (status == PermissionStatus.Denied)
                        {
                            var customAlert = new CustomAlertPageMobile(new CustomAlertData()
                            {
                                Title = AppResources.LocationPermission,
                                Message = AppResources.LocationPermissionDeniedMessage,
                                ConfirmText = null,
                                CancelText = AppResources.OK,
                                NewEntryText = null,
                                IsDisplayAlert = true
                            });

                            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                            {
                                await customAlert.Show();
                            }
                            logs.Add(new Logs
                            {
                                Key = "Error:",
                                Value = "Location permission is denied by user.",
                                StatusId = 401
                            });
                        }
                        else
                        {
                            logs.Add(new Logs
                            {
                                Key = "Error:",
                                Value = "Location permission is needed." + status.ToString(),
                                StatusId = 401
                            });

                            var customAlert = new CustomAlertPageMobile(new CustomAlertData()
                            {
                                Title = AppResources.LocationPermission,
                                Message = AppResources.LocationPermissionMessage,
                                ConfirmText = null,
                                CancelText = AppResources.OK,
                                NewEntryText = null,
                                IsDisplayAlert = true
                            });

                            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                            {
                                await customAlert.Show();
                            }
                        }

                        // Both the Denied path and the other-status path share this single log
                        // write.
                        logModel.Logs = logs;
                        LogUtil.AddLog(logModel);
                    }
                }
                catch (Exception ex)
                {
                    // General Unsuccessful
                    LogDataModel logModel = new LogDataModel();
                    // Any exception is logged with a generic "Unsuccessful" entry plus its
                    // message; nothing is shown to the user.
                    logModel.LogTitle = "Location Permission for Wi-Fi Error";
                    logModel.LogDate = DateTime.Now;
                    List<Logs> logs = new List<Logs>
                    {
                        new Logs()
                        {
                        Key = "Error:",
                        Value = "Unsuccessful",
                        StatusId = 401
                         },
                        new Logs()
                        {
                        Key = "Exception:",
                        Value = ex.Message,
                        StatusId = 401
                    }
                    };
                    logModel.Logs = logs;
                    LogUtil.AddLog(logModel);
                }
            }
        }

        /// <summary>
        /// Pops every popup on the global stack, not just those opened here, and does nothing when
        /// the stack is empty.
        /// </summary>
        public async Task CloseRemoteFiles()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync();
            }
        }

        /// <summary>
        /// Mirrors the toast event's success flag into the bound property.
        /// </summary>
        private void ShowToast(ToastShowEventData data)
        {
            ShowToastMessage = data.ShowSuccessfulToast;
        }


        /// <summary>
        /// Runs as an async void event handler, and only when the reported state differs from the
        /// current one. On a connect it checks the SFTP connection and loads files; on a disconnect
        /// it resets the page. Busy is cleared after every branch.
        /// </summary>
        private async void WifiChangeRequest(WifiChangeRequestEventData data)
        {
            if (IsConnected != data.IsConnected)
            {
                if (data.IsConnected)
                {
                    ShowNotConnectedStatus = false;
                    IsBusy = true;

                    // Uses the stored "Ssid" and "Password" preferences; PopulateData makes the
                    // same call with the same values.
                    int connectSocketStatus = NetworkUtil.CheckSftpConnection(Preferences.Get("Ssid", string.Empty), "sftp", Preferences.Get("Password", string.Empty));
                
					if (connectSocketStatus == 200)
                    {
                        // IsConnected is set only after a successful check, because PopulateData
                        // fetches only while IsConnected is true.
                        IsConnected = data.IsConnected;

                        if (IsConnected)
                        {
                            if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
                            {
                                // Up to 10 loads with 1 s between them: after a 0.5 s wait, a
                                // device that never returns 200 or 401 takes about 9.5 s plus the
                                // call times. A 401 stops the retries and flags the password error
                                // for the Wi-Fi page.
                                await Task.Delay(500);
                                int tries = 10;
                                while (true)
                                {
                                    var dataStatus = PopulateData();
                                    if (dataStatus == 200)
                                    {
                                        break;
                                    }
                                    else if (dataStatus == 401)
                                    {
                                        ShowPasswordError = true;
                                        break;
                                    }

                                    if (--tries == 0)
                                    {
                                        break;
                                    }

                                    await Task.Delay(1000);
                                }

                            }

                            // The empty-list status is chosen after loading, unless loading left
                            // the page disconnected. UWP and macOS skip the fetch, so they depend
                            // on what Traces already holds.
                            if (Traces.Count > 0)
                            {
                                ShowNotConnectedStatus = false;
                                ShowEmptyFilesStatus = false;
                            }
                            else if (IsConnected)
                            {
                                ShowNotConnectedStatus = false;
                                ShowEmptyFilesStatus = true;
                            }
                        }
                    }
                    else if (connectSocketStatus == 401)
                    {
						// The code treats 401 as a rejected password: the stored one is cleared
						// and the page shows as disconnected.
						Preferences.Set("Password", string.Empty);

                        IsConnected = false;
                        ShowNotConnectedStatus = true;
                        ShowEmptyFilesStatus = false;
                    }
                    else if (connectSocketStatus == 403)
					{
                        // On 403 the page goes disconnected and the user gets steps for enabling
                        // local network access.
                        IsConnected = false;
                        ShowNotConnectedStatus = true;

                        var popup = new CustomAlertData()
						{
							Title = AppResources.EnableLocalNetworkPermission,
							Message = "1. " + AppResources.OpenSetting + "\n" + "2. " + AppResources.SelectPrivacy + "\n" + "3. " + AppResources.SelectLocalNetwork + "\n" + "4. " + AppResources.TurnOnLocalNetwork,
							ConfirmText = AppResources.OK,
							CancelText = AppResources.Cancel,
							NewEntryText = null,
							IsDisplayAlert = true
						};

                        var customAlert = new CustomAlertPageMobile(popup, true, 1.2);

						if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
						{
							// The alert is posted to the main thread and not awaited, so IsBusy is
							// cleared before the user answers; all popups close once the alert is
							// dismissed.
							Device.BeginInvokeOnMainThread(async () =>
							{
								if ((await customAlert.Show()).Equals("true"))
								{
									DependencyService.Get<Common.DependencyServiceInterfaces.IGpsService>().OpenSettings();
								}

								// Close the remote files
								CloseRemoteFiles();
							});
						}
					}
                    else
                    {
						// Any other status is treated as a plain connection failure.
						IsConnected = false;
						ShowNotConnectedStatus = true;
						ShowEmptyFilesStatus = false;
					}
                }
                else
                {
					// A disconnect also closes selection mode, on top of the
					// ShowNotConnectedStatus setter clearing every check.
					IsConnected = false;
					ShowNotConnectedStatus = true;
					ShowEmptyFilesStatus = false;
					ShowSelectAll = false;
				}

                IsBusy = false;
			}
        }

        /// <summary>
        /// Carries out a choice from the per-file option menu. "open" opens the first checked file,
        /// "import" imports everything checked, and unknown strings do nothing.
        /// </summary>
        private async Task PerformAction(string taskType)
        {
            var selectedCount = Traces.Count(x => x.Checked);

            switch (taskType)
            {
                case "open":
                    if (selectedCount > 0)
                    {
                        var selectedRemoteFile = Traces?.FirstOrDefault(x => x.Checked);

                        await OpenFile(selectedRemoteFile);
                    }

                    break;
                case "import":
                    await ImportRemoteFiles();
                    break;
                case "share":
                    await Task.Delay(1);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Parses the downloaded JSON into a trace and adds it to the current project unless its Vp
        /// conflicts. Desktop and other idioms repeat the same steps with different alert pages,
        /// and only the non-desktop path closes all popups after a success. One log entry is
        /// written per call.
        /// </summary>
        private async Task ReadFile(string traceJson)
        {
            var logModel = new LogDataModel();
            logModel.LogTitle = "Read File on TV220E";
            logModel.LogDate = DateTime.Now;
            List<Logs> logs = new List<Logs>();

            if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(traceJson))
                    {
                        var trace = TraceUtil.GetTrace(new TraceFileInfo() { TraceJson = traceJson }, 3000);

                        // A null parse result is reported as an unsupported format once the
                        // progress popup is hidden.
                        if (trace == null)
                        {
                            //Hide the Progress bar
                            await Navigation.PopPopupAsync();

                            logs.Add(new Logs()
                            {
                                Key = "Status:",
                                Value = "Failed",
                                StatusId = 401
                            });

                            logs.Add(new Logs()
                            {
                                Key = "Exception:",
                                Value = "Unsupported File Format.",
                                StatusId = 401
                            });

                            if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                            {
                                CustomAlertData customAlert = new CustomAlertData()
                                {
                                    Title = AppResources.LoadError,
                                    Message = AppResources.UnsupportedFileFormat,
                                    CancelText = AppResources.OK,
                                    IsMessageBox = true
                                };
                                await PopupNavigation.Instance.PushAsync(new CustomAlertPage(customAlert));
                            }
                        }
                        else if (Double.TryParse(TraceUtil.FormatVp(trace?.Cable?.Vp), out double selectedFileVp))
                        {
                            double? existingVp = TraceManager.Vp;
                            // A mismatch blocks loading only when a project Vp exists and traces
                            // are already loaded. For example, existing 0.66 versus file 0.68 with
                            // one trace is rejected, while the same file with no traces loads.
                            if (existingVp != null && selectedFileVp != existingVp && TraceManager.Current.Traces?.Count > 0)
                            {
                                logs.Add(new Logs()
                                {
                                    Key = "Status:",
                                    Value = "Failed",
                                    StatusId = 401
                                });

                                logs.Add(new Logs()
                                {
                                    Key = "Exception:",
                                    Value = "VPs do not match.",
                                    StatusId = 401
                                });

                                await VpsDontMatch(selectedFileVp, existingVp);
                            }
                            else
                            {
                                // The trace is added before the colours are set, so SetTraceColors
                                // sees it along with the traces already loaded.
                                TraceManager.VpUnit = "Decimal";
                                trace.Trace.IsVisible = true;
                                TraceManager.Current.AddTrace(trace);
                                TraceManager.Current.SetTraceColors();
                                TraceManager.Current.SetEventColors(trace.Trace);

                                // Zero scales become 1 before the events below are published, so
                                // subscribers never receive a zero scale.
                                if (trace.TheScaleTime == 0)
                                {
                                    trace.TheScaleTime = 1;
                                }
                                if (trace.TheScaleDb == 0)
                                {
                                    trace.TheScaleDb = 1;
                                }

                                // Published in order: trace manager changed, trace selected, then
                                // a Vp change request carrying the file's Vp, with PromptIfSame
                                // false.
                                var traceManagerChangedEventData = new TraceManagerChangedEventData() { Trace = trace };
                                _EventAggregator.GetEvent<TraceManagerChangedEvent>().Publish(traceManagerChangedEventData);

                                var traceSelectedEventData = new TraceSelectedEventData() { Trace = trace };
                                _EventAggregator.GetEvent<TraceSelectedEvent>().Publish(traceSelectedEventData);

                                var vpChangeRequestEventData = new VpChangeRequestEventData() { NewVp = trace?.Cable?.Vp, PromptIfSame = false };
                                _EventAggregator.GetEvent<VpChangeRequestEvent>().Publish(vpChangeRequestEventData);

                                logs.Add(new Logs()
                                {
                                    Key = "Status:",
                                    Value = "Success",
                                    StatusId = 200
                                });

                                logs.Add(new Logs()
                                {
                                    Key = "Filename:",
                                    Value = trace.FileName,
                                    StatusId = 200
                                });

                                //Hide the Progress bar
                                await Navigation.PopPopupAsync();
                            }
                        }
                        else
                        {
                            //Hide the Progress bar
                            await Navigation.PopPopupAsync();

                            logs.Add(new Logs()
                            {
                                Key = "Status:",
                                Value = "Failed",
                                StatusId = 401
                            });

                            logs.Add(new Logs()
                            {
                                Key = "Exception:",
                                Value = "Invalid Vp.",
                                StatusId = 401
                            });

                            if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                            {
                                var popup = new CustomAlertData()
                                {
                                    Title = AppResources.LoadError,
                                    Message = AppResources.InvalidVp,
                                    CancelText = AppResources.OK,
                                    IsMessageBox = true
                                };

                                await PopupNavigation.Instance.PushAsync(new CustomAlertPage(popup));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    logs.Add(new Logs()
                    {
                        Key = "Status:",
                        Value = "Failed",
                        StatusId = 401
                    });

                    logs.Add(new Logs()
                    {
                        Key = "Exception:",
                        Value = ex.Message,
                        StatusId = 401
                    });

                    //Hide the Progress bar
                    await Navigation.PopPopupAsync();

                    if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                    {
                        var customAlert = new CustomAlertData()
                        {
                            Title = AppResources.LoadError,
                            Message = AppResources.UnableToOpenFile,
                            CancelText = AppResources.OK,
                            IsMessageBox = true
                        };

                        await PopupNavigation.Instance.PushAsync(new CustomAlertPage(customAlert));
                    }
                }

                // The log is written once, after whichever branch ran.
                logModel.Logs = logs;
                LogUtil.AddLog(logModel);
            }
            else
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(traceJson))
                    {
                        // Same steps as the desktop path, using CustomAlertPageMobile for errors.
                        var trace = TraceUtil.GetTrace(new TraceFileInfo() { TraceJson = traceJson }, 3000);

                        if (trace == null)
                        {
                            //Hide the Progress bar
                            await Navigation.PopPopupAsync();

                            logs.Add(new Logs()
                            {
                                Key = "Status:",
                                Value = "Failed",
                                StatusId = 401
                            });

                            logs.Add(new Logs()
                            {
                                Key = "Exception:",
                                Value = "Unsupported File Format.",
                                StatusId = 401
                            });

                            var errorAlertBox = new CustomAlertPageMobile(new CustomAlertData()
                            {
                                Title = AppResources.LoadError,
                                Message = AppResources.UnsupportedFileFormat,
                                ConfirmText = null,
                                CancelText = AppResources.OK,
                                NewEntryText = null,
                                IsDisplayAlert = true
                            });

                            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                            {
                                await errorAlertBox.Show();
                            }
                        }
                        else if (Double.TryParse(TraceUtil.FormatVp(trace?.Cable?.Vp), out double selectedFileVp))
                        {
                            double? existingVp = TraceManager.Vp;

                            if (existingVp != null && selectedFileVp != existingVp && TraceManager.Current.Traces?.Count > 0)
                            {
                                logs.Add(new Logs()
                                {
                                    Key = "Status:",
                                    Value = "Failed",
                                    StatusId = 401
                                });

                                logs.Add(new Logs()
                                {
                                    Key = "Exception:",
                                    Value = "VPs do not match.",
                                    StatusId = 401
                                });

                                await VpsDontMatch(selectedFileVp, existingVp);
                            }
                            else
                            {
                                TraceManager.VpUnit = "Decimal";
                                trace.Trace.IsVisible = true;
                                TraceManager.Current.AddTrace(trace);
                                TraceManager.Current.SetTraceColors();
                                TraceManager.Current.SetEventColors(trace.Trace);

                                if (trace.TheScaleTime == 0)
                                {
                                    trace.TheScaleTime = 1;
                                }
                                if (trace.TheScaleDb == 0)
                                {
                                    trace.TheScaleDb = 1;
                                }

                                var traceManagerChangedEventData = new TraceManagerChangedEventData() { Trace = trace };
                                _EventAggregator.GetEvent<TraceManagerChangedEvent>().Publish(traceManagerChangedEventData);

                                var traceSelectedEventData = new TraceSelectedEventData() { Trace = trace };
                                _EventAggregator.GetEvent<TraceSelectedEvent>().Publish(traceSelectedEventData);

                                var vpChangeRequestEventData = new VpChangeRequestEventData() { NewVp = trace?.Cable?.Vp, PromptIfSame = false };
                                _EventAggregator.GetEvent<VpChangeRequestEvent>().Publish(vpChangeRequestEventData);

                                logs.Add(new Logs()
                                {
                                    Key = "Status:",
                                    Value = "Success",
                                    StatusId = 200
                                });

                                logs.Add(new Logs()
                                {
                                    Key = "Filename:",
                                    Value = trace.FileName,
                                    StatusId = 200
                                });

                                // close the progress popup
                                await Navigation.PopPopupAsync();

                                // After a success every popup still open is closed; the call is
                                // not awaited.
                                CloseRemoteFiles();
                            }
                        }
                        else
                        {
                            // Show Error Alert Box
                            logs.Add(new Logs()
                            {
                                Key = "Status:",
                                Value = "Failed",
                                StatusId = 401
                            });

                            // Unlike the desktop path, the progress popup is popped after the
                            // invalid-Vp alert, and only when the alert returns "false".
                            logs.Add(new Logs()
                            {
                                Key = "Exception:",
                                Value = "Invalid Vp.",
                                StatusId = 401
                            });

                            var errorAlertBox = new CustomAlertPageMobile(new CustomAlertData()
                            {
                                Title = AppResources.LoadError,
                                Message = AppResources.InvalidVp,
                                ConfirmText = null,
                                CancelText = AppResources.OK,
                                NewEntryText = null,
                                IsDisplayAlert = true
                            });

                            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                            {
                                if ((await errorAlertBox.Show()).Equals("false"))
                                {
                                    await Navigation.PopPopupAsync();
                                }
                            }

                        }
                    }


                }
                catch (Exception ex)
                {
                    logs.Add(new Logs()
                    {
                        Key = "Status:",
                        Value = "Failed",
                        StatusId = 401
                    });

                    logs.Add(new Logs()
                    {
                        Key = "Exception:",
                        Value = ex.Message,
                        StatusId = 401
                    });

                    //Hide the Progress bar
                    await Navigation.PopPopupAsync();

                    // Show Error Alert Box

                    var errorAlertBox = new CustomAlertPageMobile(new CustomAlertData()
                    {
                        Title = AppResources.LoadError,
                        Message = AppResources.UnableToOpenFile,
                        ConfirmText = null,
                        CancelText = AppResources.OK,
                        NewEntryText = null,
                        IsDisplayAlert = true
                    });

                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                    {
                        await errorAlertBox.Show();
                    }
                }

                // The log is written once, after whichever branch ran.
                logModel.Logs = logs;
                LogUtil.AddLog(logModel);
            }


        }

        /// <summary>
        /// Hides the progress popup, then shows both Vp values, for example "(0.68) ... (0.66).".
        /// UWP pushes a message-box page without waiting; other platforms await the mobile alert.
        /// </summary>
        private async Task VpsDontMatch(double? newVp, double? existingVp)
        {
            //Hide the Progress bar
            await Navigation.PopPopupAsync();

            if (Device.RuntimePlatform == "UWP")
            {
                if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                {
                    var popup = new CustomAlertData()
                    {
                        Title = AppResources.UnableToLoadTrace,
                        Message = AppResources.VpOfTrace + " (" + TraceUtil.FormatVp(newVp) + ") " + AppResources.DoesNotMatchVpOfProject + " (" + TraceUtil.FormatVp(existingVp) + ").",
                        CancelText = AppResources.OK,
                        IsMessageBox = true
                    };

                    await PopupNavigation.Instance.PushAsync(new CustomAlertPage(popup));
                }

                return;
            }

            var customAlert = new CustomAlertPageMobile(new CustomAlertData()
            {
                Title = AppResources.UnableToLoadTrace,
                Message = AppResources.VpOfTrace + " (" + TraceUtil.FormatVp(newVp) + ") " + AppResources.DoesNotMatchVpOfProject + " (" + TraceUtil.FormatVp(existingVp) + ").",
                ConfirmText = null,
                CancelText = AppResources.OK,
                NewEntryText = null,
                IsDisplayAlert = true
            });

            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
            {
                await customAlert.Show();
            }
        }

        /// <summary>
        /// Shows the date and name sort menu. Any result except "false" is saved as the new
        /// default. SortFiles also receives "false", which matches no case and leaves the order
        /// unchanged.
        /// </summary>
        private async Task SelectOptionSort()
        {
            var popup = new CustomFilterPage(new CustomFilterInfo()
            {
                IsSortableDate = true,
                IsSortableName = true
            });

            if (PageUtil.CanPopupPageOpen("CustomFilterPage"))
            {
                string result = await popup.Show();

                if (!result.Equals("false"))
                {
                    Preferences.Set("SortBy", result);
                }

                SortFiles(result);
            }
        }


        /// <summary>
        /// Toggles only the item; unlike SelectFile, it leaves selection mode and the derived
        /// properties untouched.
        /// </summary>
        private void FileTapped(RemoteTraceInfo obj)
        {
            obj.Checked = !obj.Checked;
        }

        /// <summary>
        /// Resets the project, then clears the displayed Vp.
        /// </summary>
        private void NewProject()
        {
            ProjectManager.NewProject();
            TraceManager.DisplayVp = string.Empty;
        }

        /// <summary>
        /// Replaces Traces with a newly ordered collection, so the setter notifies bindings. An
        /// empty list or an unknown key leaves it as it is. OrderBy is stable, so files with equal
        /// keys keep their current relative order.
        /// </summary>
        private void SortFiles(string sortByResult)
        {
            if (Traces != null && Traces.Any())
            {
                switch (sortByResult)
                {
                    case "sortbynameascending":
                        Traces = new ObservableCollection<RemoteTraceInfo>(Traces.OrderBy(x => x.Name));
                        break;

                    case "sortbynamedescending":
                        Traces = new ObservableCollection<RemoteTraceInfo>(Traces.OrderByDescending(x => x.Name));
                        break;

                    case "sortbydatedescending":
                        Traces = new ObservableCollection<RemoteTraceInfo>(Traces.OrderByDescending(x => x.ModifiedDate));
                        break;

                    case "sortbydateascending":
                        Traces = new ObservableCollection<RemoteTraceInfo>(Traces.OrderBy(x => x.ModifiedDate));
                        break;
                }
            }
        }

        /// <summary>
        /// Toggles the whole list. For example, with 2 of 5 checked, IsAllFilesSelected is false,
        /// so all five become checked, it becomes true, and selection mode opens. An empty list
        /// also gives true, since 0 equals 0.
        /// </summary>
        private void SelectAllFile()
        {
            foreach (var item in Traces)
            {
                item.Checked = !IsAllFilesSelected;
            }

            IsAllFilesSelected = Traces?.Count(w => w.Checked) == Traces?.Count();
            ShowSelectAll = IsAllFilesSelected;
        }

        /// <summary>
        /// Toggles one file; selection mode stays open while any file is checked.
        /// </summary>
        private void SelectFile(RemoteTraceInfo item)
        {
            item.Checked = !item.Checked;
            ShowSelectAll = Traces.Any(w => w.Checked);
            IsAllFilesSelected = Traces?.Count(w => w.Checked) == Traces?.Count();
            RaisePropertyChanged(nameof(ShowSelectedNavbarIcons));
        }

        /// <summary>
        /// Changes the files only when needed. Selecting with 3 of 5 checked checks all five.
        /// Deselecting clears them only when all are checked, so deselecting with 3 of 5 changes
        /// nothing and leaves IsChecked as it was.
        /// </summary>
        private void SelectAllData(bool selection)
        {
            RaisePropertyChanged(nameof(CheckedCount));

            if (selection && CheckedCount != Traces?.Count)
            {
                foreach (var item in Traces)
                {
                    item.Checked = selection;
                }

                IsChecked = true;
            }
            else if (!selection && CheckedCount == Traces?.Count)
            {
                foreach (var item in Traces)
                {
                    item.Checked = selection;
                }

                IsChecked = false;
            }

            RaisePropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// Reloads the list and returns the connection status. The status stays 0 when no password
        /// is stored or the page is disconnected, and no fetch is attempted then. The list is
        /// cleared first, so any status other than 200 leaves it empty.
        /// </summary>
        public int PopulateData()
        {
            var logModel = new LogDataModel();
            logModel.LogTitle = "Populate Data";
            logModel.LogDate = DateTime.Now;
            List<Logs> logs = new List<Logs>();

            var connectSocketStatus = 0;

            try
            {
                if (!ShowNotConnectedStatus)
                {
                    ShowNotConnectedStatus = false;
                }

                // Clear the existing items in the data before refresh
                Traces?.Clear();
                ShowSelectAll = false;

                string ssid = Preferences.Get("Ssid", string.Empty);
                string password = Preferences.Get("Password", string.Empty);

                // Both a stored password and IsConnected are needed; WifiChangeRequest sets
                // IsConnected before calling this.
                if (!string.IsNullOrWhiteSpace(password) && IsConnected)
                {
                    connectSocketStatus = NetworkUtil.CheckSftpConnection(ssid, "sftp", password);

                    // A 500 status is logged without entries and returned to the caller, which
                    // keeps retrying or reports the not-connected state.
                    if (connectSocketStatus != 500)
                    {
                        if (connectSocketStatus == 200)
                        {
                            // The fetched collection replaces Traces and is then sorted by the
                            // stored option.
                            Traces = NetworkUtil.GetRemoteData();

                            if (Traces.Any())
                            {
                                SortFiles(SortByOption);
                            }

                            IsBusy = false;

                            logs.Add(new Logs()
                            {
                                Key = "Status:",
                                Value = "Success",
                                StatusId = 200
                            });
                        }
                        else if (connectSocketStatus == 401)
                        {
                            // IsConnected is set false before the event is published, so this
                            // class's own WifiChangeRequest handler sees no change and does
                            // nothing; other subscribers still learn of the disconnect.
                            IsConnected = false;

                            logs.Add(new Logs()
                            {
                                Key = "Status:",
                                Value = "Failed",
                                StatusId = 401
                            });

                            logs.Add(new Logs()
                            {
                                Key = "Exception:",
                                Value = "Invalid Password.",
                                StatusId = 401
                            });

                            Preferences.Set("Password", string.Empty);
                            Preferences.Set("IsConnected", false);
                            _EventAggregator.GetEvent<WifiChangeRequestEvent>().Publish(new WifiChangeRequestEventData() { IsConnected = false });
                            ShowNotConnectedStatus = true;
                            IsConnected = false;
                            IsBusy = false;
                        }
                        else
                        {
                            ShowNotConnectedStatus = true;
                            IsConnected = false;
                            IsBusy = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logs.Add(new Logs()
                {
                    Key = "Status:",
                    Value = "Failed",
                    StatusId = 401
                });

                logs.Add(new Logs()
                {
                    Key = "Exception:",
                    Value = ex.Message,
                    StatusId = 401
                });
            }

            logModel.Logs = logs;
            LogUtil.AddLog(logModel);

            return connectSocketStatus;
        }

        /// <summary>
        /// Reports whether any file was checked and, as a side effect, clears every check and the
        /// all-selected flag. An empty or null list returns false without changing anything.
        /// </summary>
        public bool FileIsSelected()
        {
            if (Traces != null && Traces.Any())
            {
                var selectedCount = Traces.Count(item => item.Checked);

                if (selectedCount > 0)
                {
                    foreach (var item in Traces)
                    {
                        item.Checked = false;
                    }
                }

                IsAllFilesSelected = false;
                RaisePropertyChanged(nameof(ShowSelectedNavbarIcons));
                return selectedCount > 0;
            }

            return false;
        }

        /// <summary>
        /// Passes the password-error flag to the Wi-Fi page, then resets it so the error shows only
        /// once.
        /// </summary>
        public async Task ShowWifiSetting()
        {
            if (PageUtil.CanPopupPageOpen("WiFiSettingPage"))
            {
                var navParams = new NavigationParameters();
                navParams.Add("ShowPasswordError", ShowPasswordError);
                await _NavigationService.NavigateAsync("NavigationPage/WiFiSettingPage", navParams);
            }

            ShowPasswordError = false;
        }

        /// <summary>
        /// Returns an empty string when the network reports no password or no host is stored;
        /// OpenFile and ReadFile treat empty text as a failed download. This uses the current
        /// network's password, not the stored preference.
        /// </summary>
        private string GetJsonFromDevice(RemoteTraceInfo traceInfo)
        {
            string json = string.Empty;

            if (!string.IsNullOrEmpty(NetInfo.Password) && !string.IsNullOrEmpty(HostAddress))
            {
                json = NetworkUtil.GetJsonFromDevice(HostAddress, "sftp", NetInfo.Password, traceInfo);
            }

            return json;
        }

        /// <summary>
        /// Keeps the header checkbox in line with the files. For example, if every file is checked
        /// while IsChecked is false, IsAllChecked becomes true and calls SelectAllData(true), which
        /// finds all files already checked and changes nothing.
        /// </summary>
        public void CheckAllData()
        {
            RaisePropertyChanged(nameof(CheckedCount));
            RaisePropertyChanged(nameof(IsFilesImportableDesktop));
            RaisePropertyChanged(nameof(IsFilesOpenableDesktop));

            // If one file is unchecked while all were checked, setting IsAllChecked false calls
            // SelectAllData(false); since the counts differ, the remaining checks are kept.
            if (IsChecked == true && IsAllChecked == true && CheckedCount < Traces.Count)
            {
                IsAllChecked = false;
                IsChecked = false;
            }
            else if (IsChecked == false && CheckedCount == Traces.Count && IsAllChecked == false)
            {
                IsAllChecked = true;
                IsChecked = true;
            }

            RaisePropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// Starts an import of the checked files through ImportingViewPage, logs that it began and
        /// unchecks them. Nothing happens when no file is checked.
        /// </summary>
        public async Task ShowProgressBar()
        {
            var logModel = new LogDataModel();
            logModel.LogTitle = "Import File Status";
            logModel.LogDate = DateTime.Now;
            List<Logs> logs = new List<Logs>();

            // Return if there is no selected data, request from context menu when no data is selected ancd ImportCommand is called
            var selectedData = Traces?.Where(x => x.Checked);

            if (selectedData.Any())
            {
                ClsGlobalFlags.controlPopBackFlag = true;
            
                if (PageUtil.CanPopupPageOpen("ImportingViewPage"))
                {
                    var navParams = new NavigationParameters();
                    // The checked items are copied into the navigation parameter before the loop
                    // below unchecks them, which re-runs the lazy query on the same items.
                    navParams.Add("TdrList", new ObservableCollection<RemoteTraceInfo>(selectedData));

                    await _NavigationService.NavigateAsync("ImportingViewPage", navParams);
                }

                logs.Add(new Logs()
                {
                    Key = "Status:",
                    Value = "Import Started.",
                    StatusId = 500
                });

                logModel.Logs = logs;
                LogUtil.AddLog(logModel);

                foreach (var item in selectedData)
                {
                    item.Checked = false;
                }
            }
        }

        /// <summary>
        /// Forwards the menu selection to all subscribers of the menu change event.
        /// </summary>
        public void PublishMenuSelectionChangeEvent(MenuSelectionChangeEventData data)
        {
            _EventAggregator.GetEvent<MenuSelectionChangeEvent>().Publish(data);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
		{
		}

		/// <summary>
		/// Restores the connection state saved in preferences, then loads the list. UWP and macOS
		/// take the list handed in as navigation data; other platforms fetch it from the device.
		/// </summary>
		public void OnNavigatedTo(INavigationParameters parameters)
		{
            IsConnected = Preferences.Get("IsConnected", false);
            ShowNotConnectedStatus = !IsConnected;

            // This global flag is set each time the page is navigated to.
            ClsGlobalFlags.controlExitBackFlag = true;

            if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "macOS")
            {
                IsBusy = true;

                // The old collection is emptied before the new one from the "RemoteData" parameter
                // replaces it.
                Traces.Clear();

                // Populate Data only for UWP and macOS as this data is fetched when the the device is turning on the wifi
                Traces = new ObservableCollection<RemoteTraceInfo>(parameters.GetValue<ObservableCollection<RemoteTraceInfo>>("RemoteData"));

                // An empty list shows the empty-files message instead of the not-connected one.
                if(Traces.Any())
                {
                    SortFiles(SortByOption);
                }
                else
                {
                    ShowEmptyFilesStatus = true;
                    ShowNotConnectedStatus = false;
                }

                IsBusy = false;
            }
            else
            {
                // The busy indicator shows only when a fetch will follow.
                IsBusy = IsConnected;

                // The worker task posts straight back to the main thread, so PopulateData and the
                // alerts run on the UI thread after this method has returned.
                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (IsConnected)
                        {
                            // Note: Issue with iOS 14.x, where internet permissions is not asked if 'Try an open the file' is clicked
                            // Hence we are implementing a workaround to check if the permission is missing here
                            if (Device.RuntimePlatform == "iOS")
                            {
                                // This check uses the live network SSID rather than the stored
                                // one.
                                string ssid = NetworkUtil.GetNetworkInfo().SSID;

                                if(NetworkUtil.CheckSftpConnection(ssid, "sftp", Preferences.Get("Password", string.Empty)) == 403)
                                {
                                    IsBusy = false;
                                    ShowNotConnectedStatus = true;
                                    var popup = new CustomAlertData()
                                    {
                                        Title = AppResources.EnableLocalNetworkPermission,
                                        Message = "1. " + AppResources.OpenSetting + "\n" + "2. " + AppResources.SelectPrivacy + "\n" + "3. " + AppResources.SelectLocalNetwork + "\n" + "4. " + AppResources.TurnOnLocalNetwork,
                                        ConfirmText = AppResources.OK,
                                        CancelText = AppResources.Cancel,
                                        NewEntryText = null,
                                        IsDisplayAlert = true
                                    };

                                    var customAlert = new CustomAlertPageMobile(popup, true, 1.2);

                                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            if ((await customAlert.Show()).Equals("true"))
                                            {
                                                DependencyService.Get<Common.DependencyServiceInterfaces.IGpsService>().OpenSettings();
                                            }

                                            await CloseRemoteFiles();
                                        });

                                        // Returning here skips PopulateData; IsBusy has already
                                        // been cleared above.
                                        return;
                                    }
                                }
                            }

                            // Populate the data only For Android and iOS. 
                            int dataStatus = PopulateData();

                            if (dataStatus == 200)
                            {
                                IsBusy = false;
                            }
                            else if (dataStatus == 401)
                            {
                                // A 401 marks the page disconnected, flags the password error and
                                // starts the Wi-Fi flow, where ShowWifiSetting passes the flag on
                                // and then resets it.
                                ShowNotConnectedStatus = true;
                                ShowPasswordError = true;
                                await NavigateWiFi();
                            }
                            else
                            {
                                ShowNotConnectedStatus = true;
                            }
                        }

                        // Cleared on every path that reaches the end, including when the page is
                        // not connected.
                        IsBusy = false;
                    });
                });
            }
        }
    }
}

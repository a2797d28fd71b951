/*
 * Backs the file browser screen: it keeps three lists of local files split by extension (.tdr,
 * .trw, .pdf), one per tab, and drives selection, sorting, rename, share, delete and opening
 * through popup pages. GetFiles fills the lists from IFileService and re-applies the sort stored
 * under the "SortBy" preference. It runs after storage permission on navigation, after a
 * successful toast, and after delete, rename or browse. Selection lives on the FileInfoModel items
 * (IsSelected, IsSelectable) plus ShowSelectAll and IsAllFilesSelected, and share and delete act
 * on whichever items of the current tab's list are marked selected. Opening funnels through
 * ReadFile, which saves a copy through SaveFileToInternal, loads a project or adds a trace to
 * TraceManager, publishes trace events and pops popups via NavigateToMainPage. IsFilesPageEnabled
 * is turned off while a popup-driven action runs and back on when it ends or is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.DependencyServiceInterfaces;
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
using TRM.Events;
using TRM.Interfaces;
using TRM.Models;
using TRM.PopupPages;
using TRM.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TRM.ViewModels
{
    /// <summary>
    /// Prism view model for the files page; Initialize restores the tab, and OnNavigatedTo loads
    /// the file lists once storage permission is settled.
    /// </summary>
    public class FilesPageViewModel : BindableBase, IInitialize, INavigationAware
    {
        private readonly IEventAggregator _EventAggregator;
        private readonly INavigationService _NavigationService;
        private int _SelectedTabIndex;
        private bool _ShowSelectAll;
        private bool _IsAllFilesSelected;
        /// <summary>
        /// One list per tab, each holding only files whose Extension matches exactly; SortFiles
        /// replaces these instances rather than reordering them, so code must read the property
        /// again after a sort.
        /// </summary>
        private ObservableCollection<FileInfoModel> _tdrList = new ObservableCollection<FileInfoModel>();
        private ObservableCollection<FileInfoModel> _TrwList = new ObservableCollection<FileInfoModel>();
        private ObservableCollection<FileInfoModel> _PdfList = new ObservableCollection<FileInfoModel>();
        private bool _IsFilesPageEnabled = true;
        private bool _ShowBrowseFrame = true;
        /// <summary>
        /// Starts true so the page shows as busy until CheckStoragePermission finishes its first
        /// load.
        /// </summary>
        private bool _IsBusy = true;

        /// <summary>
        /// Used for popup push and pop calls on this page; it is never assigned in this class, so
        /// the owner must set it before any action that pops a popup.
        /// </summary>
        public INavigation Navigation { get; set; }
        public ICommand TapCommandOpen { get; set; }
        public ICommand TapSelectFile { get; set; }
        public ICommand TapSelectAllFile { get; set; }
        public ICommand TapBrowseFile { get; set; }
        public ICommand TapBrowseTdrFile { get; set; }
        public ICommand TapFileOption { get; set; }
        public ICommand TapOptionSort { get; set; }
        public ICommand SearchPageCommand { get; set; }
        public ICommand CloseSelectAllCommand { get; set; }
        public ICommand ClearSelectAllCommand { get; set; }
        public ICommand ShareCommand { get; set; }
        public ICommand DeleteCommand { get; set; }

        public ObservableCollection<FileInfoModel> TdrList
        {
            get => _tdrList;
            set
            {
                _tdrList = value;
                RaisePropertyChanged(nameof(TdrList));
            }
        }

        public ObservableCollection<FileInfoModel> TrwList
        {
            get => _TrwList;
            set
            {
                _TrwList = value;
                RaisePropertyChanged(nameof(TrwList));
            }
        }

        public ObservableCollection<FileInfoModel> PdfList
        {
            get => _PdfList;
            set
            {
                _PdfList = value;
                RaisePropertyChanged(nameof(PdfList));
            }
        }

        /// <summary>
        /// Tab indexes map 0 to .tdr, 1 to .trw and any other value to .pdf, the same order used by
        /// every "current list" lookup below.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _SelectedTabIndex;
            set
            {
                _SelectedTabIndex = value;
                // The three IsSelectedTab flags are computed from the index, so they have to be
                // raised here by hand or bound views keep showing the old tab.
                RaisePropertyChanged(nameof(SelectedTabIndex));
                RaisePropertyChanged(nameof(IsSelectedTabTdr));
                RaisePropertyChanged(nameof(IsSelectedTabTrw));
                RaisePropertyChanged(nameof(IsSelectedTabPdf));
            }
        }

        public bool IsSelectedTabTdr => SelectedTabIndex == 0;

        public bool IsSelectedTabTrw => SelectedTabIndex == 1;

        public bool IsSelectedTabPdf => SelectedTabIndex == 2;

        /// <summary>
        /// Read from preferences on each access with a default of true, so a change only shows
        /// after something raises PropertyChanged for it.
        /// </summary>
        public bool AllowTabChange => Preferences.Get("AllowTabChange", true);

        public bool IsFilesPageEnabled
        {
            get => _IsFilesPageEnabled;
            set
            {
                _IsFilesPageEnabled = value;
                RaisePropertyChanged(nameof(IsFilesPageEnabled));
            }
        }

        /// <summary>
        /// Selection mode flag; it also drives HideSelectAll and ShowSelectedNavbarIcons, which are
        /// computed and must be raised alongside it.
        /// </summary>
        public bool ShowSelectAll
        {
            get => _ShowSelectAll;
            set
            {
                SetProperty(ref _ShowSelectAll, value);
                RaisePropertyChanged(nameof(HideSelectAll));
                RaisePropertyChanged(nameof(ShowSelectedNavbarIcons));
            }
        }

        /// <summary>
        /// True only while in selection mode and at least one item of the current tab is selected;
        /// for example, with ShowSelectAll true and none of three PDF items selected it returns
        /// false.
        /// </summary>
        public bool ShowSelectedNavbarIcons
        {
            get
            {
                var currentList = IsSelectedTabTdr ? TdrList : IsSelectedTabTrw ? TrwList : PdfList;
                if (ShowSelectAll)
                {
                    return currentList.Any(x => x.IsSelected);
                }
                return false;
            }
        }

        public bool HideSelectAll => !ShowSelectAll;

        public bool IsAllFilesSelected
        {
            get => _IsAllFilesSelected;
            set
            {
                SetProperty(ref _IsAllFilesSelected, value);
                RaisePropertyChanged(nameof(SelectAllIcon));
            }
        }

        /// <summary>
        /// Icon glyph for the select-all button, switched on IsAllFilesSelected; IsAllFilesSelected
        /// raises this name when it changes.
        /// </summary>
        public string SelectAllIcon => IsAllFilesSelected ? "\uF132" : "\uF131";

        /// <summary>
        /// Looked up from application resources on each read; a missing key makes the indexer
        /// throw.
        /// </summary>
        public Color SelectAllIconColor => (Color)Application.Current.Resources["SecondryColor"];

        /// <summary>
        /// Raises PropertyChanged only when the value really changes, unlike most setters here.
        /// </summary>
        public bool ShowBrowseFrame
        {
            get => _ShowBrowseFrame;
            set
            {
                if (_ShowBrowseFrame != value)
                {
                    _ShowBrowseFrame = value;
                    RaisePropertyChanged(nameof(ShowBrowseFrame));
                }
            }
        }

        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                _IsBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Current sort key, defaulting to date descending when nothing has been saved;
        /// SelectOptionSort writes the same preference key.
        /// </summary>
        public string SortByOption => Preferences.Get("SortBy", "sortbydatedescending");

        public FilesPageViewModel(IEventAggregator eventAggregator, INavigationService navigationService)
        {
            _EventAggregator = eventAggregator;
            _NavigationService = navigationService;
            // Any successful toast triggers a full reload of the lists, so actions that end in a
            // success toast do not need to refresh the page themselves.
            _EventAggregator.GetEvent<ToastShowEvent>().Subscribe(RefreshFiles);
            TapCommandOpen = new Command<FileInfoModel>(OpenFile);
            TapBrowseFile = new Command<string>(BrowseFile);
            // Async work is wrapped in lambdas so the command awaits it; commands bound to async
            // void methods run fire-and-forget.
            TapBrowseTdrFile = new Command(async () => await BrowseTdrFile());
            TapFileOption = new Command<FileInfoModel>(SelectOptionFile);
            TapOptionSort = new Command<string>(SelectOptionSort);
            SearchPageCommand = new Command(async () => await ShowSearchPage());
            TapSelectFile = new Command<FileInfoModel>(SelectFile);
            TapSelectAllFile = new Command<string>(SelectAllFile);
            CloseSelectAllCommand = new Command(CloseSelectAll);
            ShareCommand = new Command(async () => await ShareSelected());
            DeleteCommand = new Command(async () => await DeleteSelected());
            ClearSelectAllCommand = new Command(ClearSelectAll);
        }

        /// <summary>
        /// Reloads only for successful toasts; failure toasts leave the lists untouched.
        /// </summary>
        private void RefreshFiles(ToastShowEventData obj)
        {
            if (obj.ShowSuccessfulToast)
            {
                GetFiles();
            }
        }

        /// <summary>
        /// Clears selection in every tab but stays in selection mode, unlike CloseSelectAll, which
        /// also leaves the mode.
        /// </summary>
        private void ClearSelectAll()
        {
            FileIsSelected();
            IsAllFilesSelected = false;
            RaisePropertyChanged(nameof(ShowSelectedNavbarIcons));
        }

        /// <summary>
        /// Turning ShowSelectAll off first and then clearing items means the navbar icons are
        /// refreshed by FileIsSelected at the end.
        /// </summary>
        private void CloseSelectAll()
        {
            ShowSelectAll = false;
            FileIsSelected();
        }

        /// <summary>
        /// Maps the current tab to its extension so SelectOptionResult picks the matching list; the
        /// same mapping is repeated in DeleteSelected.
        /// </summary>
        private async Task ShareSelected()
        {
            string type = IsSelectedTabPdf ? ".pdf" : IsSelectedTabTrw ? ".trw" : ".tdr";
            await SelectOptionResult("share", type);
        }

        private async Task DeleteSelected()
        {
            string type = IsSelectedTabPdf ? ".pdf" : IsSelectedTabTrw ? ".trw" : ".tdr";
            await SelectOptionResult("delete", type);
        }

        /// <summary>
        /// The search page returns the chosen file or null; a chosen file is opened straight away,
        /// while null only re-enables the page.
        /// </summary>
        public async Task ShowSearchPage()
        {
            if (PageUtil.CanPopupPageOpen("SearchFilePage"))
            {
                var searchPage = new SearchFilePage();
                var file = await searchPage.Show(SelectedTabIndex);
                if (file != null)
                {
                    await ReadFile(file.FullPath, file.Name, file.Extension, null);
                }
                else
                {
                    IsFilesPageEnabled = true;
                }
            }
        }

        /// <summary>
        /// Toggles one item and recomputes selection state from its own tab's list; for example,
        /// selecting the last unselected of 3 items gives a count of 3 and IsAllFilesSelected true.
        /// </summary>
        private void SelectFile(FileInfoModel file)
        {
            file.IsSelected = !file.IsSelected;
            var currentList = file.Extension == ".tdr" ? TdrList : file.Extension == ".trw" ? TrwList : PdfList;
            // Leaving the last selected item unselected ends selection mode here.
            ShowSelectAll = currentList.Any(w => w.IsSelected);
            IsAllFilesSelected = currentList.Count(w => w.IsSelected) == currentList.Count;
            RaisePropertyChanged(nameof(ShowSelectedNavbarIcons));
        }

        /// <summary>
        /// Acts as a toggle: when everything is already selected all items are cleared, otherwise
        /// all are set.
        /// </summary>
        private void SelectAllFile(string type)
        {
            var currentList = type == ".tdr" ? TdrList : type == ".trw" ? TrwList : PdfList;
            foreach (var file in currentList)
            {
                file.IsSelected = !IsAllFilesSelected;
            }
            // An empty list counts as fully selected because 0 equals 0, which then also turns on
            // ShowSelectAll.
            IsAllFilesSelected = currentList.Count(w => w.IsSelected) == currentList.Count;
            ShowSelectAll = IsAllFilesSelected;
        }

        /// <summary>
        /// The enabled check blocks a second options popup from a quick double tap, since the flag
        /// is cleared before any await.
        /// </summary>
        private async void SelectOptionFile(FileInfoModel file)
        {
            if (!IsFilesPageEnabled)
            {
                return;
            }

            IsFilesPageEnabled = false;
            string fileType = file.Extension;
            var filterPage = new CustomFilterPage(new CustomFilterInfo { IsOpenable = true, IsRenamable = true, IsSharable = true, IsDeletable = true }, null);
            // The tapped file is marked selected so SelectOptionResult, which works only on
            // selected items, acts on it; any other items already selected in that list are
            // included for delete and share.
            file.IsSelected = true;
            if (PageUtil.CanPopupPageOpen("CustomFilterPage"))
            {
                string option = await filterPage.Show();
                // The popup returns "false" when dismissed without a choice; any other string is
                // handed to SelectOptionResult as the action name.
                if (option != "false")
                {
                    IsFilesPageEnabled = true;
                    await SelectOptionResult(option, fileType);
                }
            }
            // The file is deselected whether or not an action ran, so an options tap never leaves
            // a stray selection behind.
            file.IsSelected = false;
            IsFilesPageEnabled = true;
        }

        /// <summary>
        /// Runs one named action on the selected items of the list for the given extension; every
        /// branch does nothing when no item is selected, and an unknown action name falls through
        /// the switch silently.
        /// </summary>
        private async Task SelectOptionResult(string result, string type)
        {
            var currentList = type == ".tdr" ? TdrList : type == ".trw" ? TrwList : PdfList;
            int selectedCount = currentList.Count(x => x.IsSelected);

            switch (result)
            {
                case "delete":
                    if (selectedCount == 0)
                    {
                        break;
                    }
                    var deleteAlert = new CustomAlertPageMobile(new CustomAlertData { Title = "Delete File", Message = "Do you want to delete selected files?", ConfirmText = AppResources.Yes, CancelText = AppResources.No, NewEntryText = null, IsDisplayAlert = true }, true, 1d);
                    // Deletes only after the alert returns "true", then reloads so the removed
                    // files disappear from all three lists.
                    if ((await deleteAlert.Show()).Equals("true"))
                    {
                        foreach (var file in currentList.Where(x => x.IsSelected))
                        {
                            DependencyService.Get<IFileService>().DeleteFile(file.FullPath);
                        }
                        GetFiles();
                    }
                    break;

                case "open":
                    if (selectedCount == 0)
                    {
                        break;
                    }
                    // With several items selected only the first in list order is opened.
                    var fileToOpen = currentList.FirstOrDefault(x => x.IsSelected);
                    await ReadFile(fileToOpen.FullPath, fileToOpen.Name, type, null);
                    // NavigateToMainPage clears selections and pops popups only for trace and
                    // project files; a PDF is handed to the system viewer instead.
                    if (type == ".tdr" || type == ".trw")
                    {
                        NavigateToMainPage();
                    }
                    break;

                case "share":
                    if (selectedCount == 0)
                    {
                        break;
                    }
                    // The progress popup is shown before the network check, so both the no-network
                    // path and ShareFiles pop it before showing anything else.
                    if (PageUtil.CanPopupPageOpen("ProgressBarPage"))
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new ProgressBarPage(AppResources.Loading), true);
                    }
                    if (!await NetworkUtil.IsInternetAvailable())
                    {
                        var alertData = new CustomAlertData { Title = AppResources.NoWifi, Message = AppResources.ChangeWifi, ConfirmText = AppResources.Yes, CancelText = AppResources.No, NewEntryText = null, IsDisplayAlert = true };
                        var customAlert = new CustomAlertPageMobile(alertData, true, 1d);
                        if (!PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                        {
                            break;
                        }
                        // Pops the progress popup so the Wi-Fi alert is on top; a "true" answer
                        // opens the device Wi-Fi settings and nothing is shared.
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await Navigation.PopPopupAsync(true);
                        }
                        if ((await customAlert.Show()).Equals("true"))
                        {
                            await DependencyService.Get<INetworkService>().OpenWifiSetting();
                        }
                        break;
                    }
                    var filePaths = new List<string>();
                    foreach (var file in currentList.Where(x => x.IsSelected))
                    {
                        filePaths.Add(file.FullPath);
                    }
                    await ShareFiles(filePaths, type);
                    break;

                case "rename":
                    if (selectedCount == 0)
                    {
                        break;
                    }
                    // Rename acts on the first selected item only.
                    await RenameFile(currentList.FirstOrDefault(x => x.IsSelected));
                    break;
            }
        }

        /// <summary>
        /// A chosen sort key is saved to preferences before sorting, so the next GetFiles keeps the
        /// same order.
        /// </summary>
        private async void SelectOptionSort(string type)
        {
            var filterPage = new CustomFilterPage(new CustomFilterInfo { IsSortableDate = true, IsSortableName = true }, null);
            if (PageUtil.CanPopupPageOpen("CustomFilterPage"))
            {
                string sortBy = await filterPage.Show();
                if (!sortBy.Equals("false"))
                {
                    Preferences.Set("SortBy", sortBy);
                    SortFiles(sortBy);
                }
            }
        }

        /// <summary>
        /// Builds new sorted collections for all three tabs and assigns them through the properties
        /// so bindings get PropertyChanged; an unknown key leaves the lists as they are, and
        /// OrderBy keeps equal keys in their existing order.
        /// </summary>
        private void SortFiles(string sortByResult)
        {
            switch (sortByResult)
            {
                case "sortbynameascending":
                    TdrList = new ObservableCollection<FileInfoModel>(TdrList.OrderBy(x => x.Name));
                    TrwList = new ObservableCollection<FileInfoModel>(TrwList.OrderBy(x => x.Name));
                    PdfList = new ObservableCollection<FileInfoModel>(PdfList.OrderBy(x => x.Name));
                    break;
                case "sortbynamedescending":
                    TdrList = new ObservableCollection<FileInfoModel>(TdrList.OrderByDescending(x => x.Name));
                    TrwList = new ObservableCollection<FileInfoModel>(TrwList.OrderByDescending(x => x.Name));
                    PdfList = new ObservableCollection<FileInfoModel>(PdfList.OrderByDescending(x => x.Name));
                    break;
                case "sortbydatedescending":
                    TdrList = new ObservableCollection<FileInfoModel>(TdrList.OrderByDescending(x => x.CreatedDate));
                    TrwList = new ObservableCollection<FileInfoModel>(TrwList.OrderByDescending(x => x.CreatedDate));
                    PdfList = new ObservableCollection<FileInfoModel>(PdfList.OrderByDescending(x => x.CreatedDate));
                    break;
                case "sortbydateascending":
                    TdrList = new ObservableCollection<FileInfoModel>(TdrList.OrderBy(x => x.CreatedDate));
                    TrwList = new ObservableCollection<FileInfoModel>(TrwList.OrderBy(x => x.CreatedDate));
                    PdfList = new ObservableCollection<FileInfoModel>(PdfList.OrderBy(x => x.CreatedDate));
                    break;
            }
        }

        /// <summary>
        /// Asks for a new name, then renames through IFileService, adding a numbered suffix when
        /// the target already exists; a cancel is logged as unsuccessful and failures show an error
        /// alert.
        /// </summary>
        private async Task RenameFile(FileInfoModel fileInfo)
        {
            var logModel = new LogDataModel();
            logModel.LogTitle = "Rename File";
            logModel.LogDate = DateTime.Now;
            var logs = new List<Logs>();

            // The entry is prefilled with the name minus its extension; for example "run.tdr" with
            // ".tdr" shows "run".
            string newName = fileInfo.Name.Replace(fileInfo.Extension, string.Empty);
            newName = await new CustomAlertPageMobile(new CustomAlertData { Title = "Rename", Message = null, ConfirmText = AppResources.OK, CancelText = AppResources.Cancel, NewEntryText = newName, FileExtension = fileInfo.Extension, IsDisplayAlert = false }, true, 1d).Show();

            // The alert page returns the literal "false" on cancel, so a file can't be renamed to
            // that exact text.
            if (newName.Equals("false"))
            {
                logs.Add(new Logs { Key = "Status:", Value = "Unsuccessful", StatusId = 401 });
                logs.Add(new Logs { Key = "Error:", Value = "Canceled by user.", StatusId = 401 });
                logModel.Logs = logs;
                LogUtil.AddLog(logModel);
                return;
            }

            // A name equal to the old one, ignoring case, only reloads the lists and skips the
            // rename call.
            if (newName.ToLower() == fileInfo.Name.Replace(fileInfo.Extension, string.Empty).ToLower())
            {
                GetFiles();
                return;
            }

            // Adds the extension when the user left it off, so "run2" becomes "run2.tdr".
            if (!newName.EndsWith(fileInfo.Extension))
            {
                newName += fileInfo.Extension;
            }

            // The new path is the new name in the file's own folder.
            string newPath = Path.Combine(Path.GetDirectoryName(fileInfo.FullPath), newName);
            // Probes numbered names until a free one is found; with "run2.tdr" taken it tries
            // "run2(1).tdr", then "run2(2).tdr", and so on.
            if (File.Exists(newPath))
            {
                bool exists = true;
                int counter = 1;
                while (exists)
                {
                    // The extension is stripped only on the first pass; later passes reuse the
                    // bare name and change only the counter.
                    if (newName.EndsWith(fileInfo.Extension))
                    {
                        newName = newName.Replace(fileInfo.Extension, string.Empty);
                    }
                    string numberedName = newName + "(" + counter + ")" + fileInfo.Extension;
                    newPath = Path.Combine(Path.GetDirectoryName(fileInfo.FullPath), numberedName);
                    counter++;
                    if (!File.Exists(newPath))
                    {
                        exists = false;
                    }
                }
            }

            // The service returns true on success, which reloads the lists; false shows a
            // one-button error alert.
            if (DependencyService.Get<IFileService>().RenameFile(fileInfo.FullPath, newPath))
            {
                GetFiles();
            }
            else
            {
                await new CustomAlertPageMobile(new CustomAlertData { Title = "Error", Message = "Rename Error", ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false, 1d).Show();
            }

            logModel.Logs = logs;
            LogUtil.AddLog(logModel);
        }

        /// <summary>
        /// Offers local browsing or remote files; any other result, including a dismissed popup,
        /// does nothing.
        /// </summary>
        private async Task BrowseTdrFile()
        {
            var filterPage = new CustomFilterPage(new CustomFilterInfo { IsBrowsable = true }, null);
            if (!PageUtil.CanPopupPageOpen("CustomFilterPage"))
            {
                return;
            }

            switch (await filterPage.Show())
            {
                case "browseotherlocations":
                    BrowseFile(".tdr");
                    break;
                case "browseremote":
                    await _NavigationService.NavigateAsync("NavigationPage/RemoteFilesPage");
                    // Selection is cleared after navigating so the page isn't left in selection
                    // mode on return.
                    CloseSelectAll();
                    break;
            }
        }

        /// <summary>
        /// Opens the platform file picker for the given extension once storage read permission is
        /// granted, then opens the picked file through ReadFile and reloads the lists.
        /// </summary>
        private async void BrowseFile(string type)
        {
            if (await Permissions.RequestAsync<Permissions.StorageRead>() == PermissionStatus.Granted)
            {
                // iOS and Android filters are broad types (any data or any binary stream), so the
                // real extension check happens after the file is picked.
                var tdrFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.iOS, new[] { "public.data" } },
                    { DevicePlatform.Android, new[] { "application/octet-stream" } },
                    { DevicePlatform.UWP, new[] { ".tdr" } },
                    { DevicePlatform.macOS, new[] { "tdr" } }
                });
                var trwFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.iOS, new[] { "public.data" } },
                    { DevicePlatform.Android, new[] { "application/octet-stream" } },
                    { DevicePlatform.UWP, new[] { ".trw" } },
                    { DevicePlatform.macOS, new[] { "trw" } }
                });
                var pdfFileType = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                {
                    { DevicePlatform.iOS, new[] { "public.data" } },
                    { DevicePlatform.Android, new[] { "application/pdf" } },
                    { DevicePlatform.UWP, new[] { ".pdf" } },
                    { DevicePlatform.macOS, new[] { "pdf" } }
                });
                var fileType = type == ".tdr" ? tdrFileType : type == ".trw" ? trwFileType : pdfFileType;
                var options = new PickOptions { PickerTitle = AppResources.SelectTdr, FileTypes = fileType };

                try
                {
                    var pickedFile = await FilePicker.PickAsync(options);
                    if (pickedFile != null)
                    {
                        // Keeps only the first four characters of the extension, for example
                        // ".tdr" from ".tdr1"; an extension shorter than four characters makes
                        // Substring throw, and that is handled by the catch below.
                        string extension = Path.GetExtension(pickedFile.FileName).Substring(0, 4);
                        if (extension == ".pdf" || extension == ".tdr" || extension == ".trw")
                        {
                            await ReadFile(pickedFile.FullPath, pickedFile.FileName, extension, pickedFile);
                        }
                        else if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                        {
                            // When the alert closes with "false" the page is re-enabled and the
                            // method returns before GetFiles.
                            if ((await new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.LoadError, Message = AppResources.UnsupportedFileFormat, ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false, 1d).Show()).Equals("false"))
                            {
                                IsFilesPageEnabled = true;
                                return;
                            }
                        }
                    }
                    // Also runs when the picker was cancelled, so the lists reflect any copy saved
                    // by ReadFile.
                    GetFiles();
                }
                catch (Exception ex)
                {
                    // Any failure in picking or opening is logged with the exception message and
                    // reported as an unsupported format.
                    var logModel = new LogDataModel { LogTitle = "Browse File Error", LogDate = DateTime.Now };
                    var logs = new List<Logs>();
                    logs.Add(new Logs { Key = "Status:", Value = "Failed", StatusId = 401 });
                    logs.Add(new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 });
                    logModel.Logs = logs;
                    LogUtil.AddLog(logModel);

                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                    {
                        if ((await new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.LoadError, Message = AppResources.UnsupportedFileFormat, ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false, 1d).Show()).Equals("false"))
                        {
                            IsFilesPageEnabled = true;
                        }
                    }
                }
            }
            else if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
            {
                // Permission not granted: only an alert is shown and no picker opens.
                if ((await new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.StoragePermission, Message = AppResources.StoragePermissionOpenMessage, ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false, 1d).Show()).Equals("false"))
                {
                    IsFilesPageEnabled = true;
                }
            }
        }

        /// <summary>
        /// In selection mode a tap toggles the item; otherwise the item is opened through ReadFile.
        /// </summary>
        private async void OpenFile(FileInfoModel item)
        {
            IsFilesPageEnabled = false;
            if (item == null)
            {
                return;
            }

            string extension = item.Extension;
            var currentList = extension == ".tdr" ? TdrList : extension == ".trw" ? TrwList : PdfList;
            // Only items of the tapped item's own extension count, so a selection in another tab
            // does not switch this tab into selection mode.
            int selectedCount = currentList.Count(x => x.IsSelected && x.Extension == extension);
            if (selectedCount > 0)
            {
                item.IsSelected = !item.IsSelected;
                // Deselecting the last selected item ends selection mode: items lose IsSelectable
                // and the select-all bar is hidden.
                if (selectedCount == 1 && !item.IsSelected)
                {
                    foreach (var file in currentList)
                    {
                        file.IsSelectable = false;
                    }
                    ShowSelectAll = false;
                }
                IsAllFilesSelected = currentList.Count(w => w.IsSelected) == currentList.Count;
                RaisePropertyChanged(nameof(ShowSelectedNavbarIcons));
                IsFilesPageEnabled = true;
            }
            else if (item.FullPath != null)
            {
                await ReadFile(item.FullPath, item.Name, extension, null);
            }
        }

        /// <summary>
        /// Only a Denied result shows the alert; Granted and any other status go on to load the
        /// files and clear IsBusy.
        /// </summary>
        public async Task CheckStoragePermission()
        {
            if (await Permissions.RequestAsync<Permissions.StorageRead>() == PermissionStatus.Denied && PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
            {
                if ((await new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.StoragePermission, Message = AppResources.StoragePermissionOpenMessage, ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false, 1d).Show()).Equals("false"))
                {
                    // IsBusy is cleared only when the alert closes with "false"; the file lists
                    // are not loaded on this path.
                    IsBusy = false;
                }
            }
            else
            {
                GetFiles();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears and refills the three lists from IFileService, dropping files with any other
        /// extension, then sorts and leaves selection mode.
        /// </summary>
        private void GetFiles()
        {
            TrwList.Clear();
            TdrList.Clear();
            PdfList.Clear();
            var files = DependencyService.Get<IFileService>().GetFileList();
            // Extension comparison is exact and case-sensitive, so a file reported as ".TDR" lands
            // in no list.
            for (int i = 0; i < files.Count; i++)
            {
                if (files[i].Extension == ".trw")
                {
                    TrwList.Add(files[i]);
                }
                else if (files[i].Extension == ".tdr")
                {
                    TdrList.Add(files[i]);
                }
                else if (files[i].Extension == ".pdf")
                {
                    PdfList.Add(files[i]);
                }
            }
            // SortFiles swaps in new collection instances, so the cleared ones above are no longer
            // the bound lists after this call.
            SortFiles(SortByOption);
            ShowSelectAll = false;
        }

        /// <summary>
        /// Saves a copy of an opened file through the platform services unless its tab already
        /// lists a file of that name, compared without case.
        /// </summary>
        public async Task SaveFileToInternal(string fileName, string filePath, string jsonData, string type)
        {
            var currentList = type == ".tdr" ? TdrList : type == ".trw" ? TrwList : PdfList;
            if (currentList.Any(item => item.Name.ToLower() == fileName.ToLower()))
            {
                return;
            }

            if (type == ".pdf")
            {
                // The PDF exporter gets the name without its extension and the raw bytes read from
                // filePath.
                await DependencyService.Get<IpdfFilePickerService>().Export(fileName.Replace(type, string.Empty), File.ReadAllBytes(filePath), false);
            }
            else if (type == ".trw" || type == ".tdr")
            {
                // Trace and project files are written from the JSON text already read by ReadFile,
                // not re-read from disk.
                await DependencyService.Get<ITraceFilePickerService>().WriteText(jsonData, fileName);
            }
        }

        /// <summary>
        /// Opens a file by type: PDFs go to the system viewer, .trw project files replace the
        /// current project, and .tdr traces are added to TraceManager after format and Vp checks;
        /// result is the picker result and, when present, is read instead of filePath.
        /// </summary>
        public async Task ReadFile(string filePath, string fileName, string type, FileResult result = null)
        {
            try
            {
                // Returns silently when any argument is null or TraceManager has no trace
                // collection yet.
                if (filePath == null || fileName == null || type == null || TraceManager.Current.Traces == null)
                {
                    return;
                }

                if (type == ".pdf")
                {
                    IsFilesPageEnabled = false;
                    await SaveFileToInternal(fileName, filePath, string.Empty, type);
                    // The local copy is saved before launching, so a PDF opened from elsewhere
                    // then shows up in the PDF tab after the next reload.
                    await Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(filePath) });
                    IsFilesPageEnabled = true;
                    return;
                }

                if (type == ".trw")
                {
                    Preferences.Set("LastFileName", fileName);
                    // Only paths ending with the project extension load as projects; any other
                    // .trw path shows the unsupported-format alert below.
                    if (filePath.EndsWith(ProjectManager.ProjectFileExtension))
                    {
                        IsFilesPageEnabled = false;
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new ProgressBarPage(AppResources.Loading), true);
                        string projectJson;
                        // Picked files are read through the FileResult stream, which covers picks
                        // that are not readable as a plain path.
                        if (result == null)
                        {
                            projectJson = File.ReadAllText(filePath);
                        }
                        else
                        {
                            using var reader = new StreamReader(await result.OpenReadAsync());
                            projectJson = reader.ReadToEnd();
                        }
                        await SaveFileToInternal(fileName, filePath, projectJson, type);
                        if (projectJson == null)
                        {
                            return;
                        }

                        // Opening over a loaded project with traces asks first; the progress popup
                        // is popped so the alert is visible and pushed again after confirmation.
                        if (ProjectManager.Current != null && ProjectManager.Current.Project != null && TraceManager.Current.Traces.Any())
                        {
                            await Navigation.PopPopupAsync(true);
                            var confirmAlert = new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.Confirmation, Message = AppResources.ClearAndOpen + " " + AppResources.OpenNewProjectMobile, ConfirmText = AppResources.Yes, CancelText = AppResources.Cancel, NewEntryText = null, IsDisplayAlert = true }, true, 1d);
                            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                            {
                                if ((await confirmAlert.Show()).Equals("false"))
                                {
                                    IsFilesPageEnabled = true;
                                    // With two popups left after a cancel, one more is popped so
                                    // the page is not left under a progress overlay.
                                    if (PopupNavigation.Instance.PopupStack.Count == 2)
                                    {
                                        await Navigation.PopPopupAsync(true);
                                    }
                                    return;
                                }
                                await Application.Current.MainPage.Navigation.PushPopupAsync(new ProgressBarPage(AppResources.Loading), true);
                            }
                        }

                        // The project is built from the JSON already read, paired with its path.
                        ProjectManager.GetProject(new ProjectFileInfo { Path = filePath, Json = projectJson });
                        await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                        NavigateToMainPage();
                        return;
                    }

                    var unsupportedAlert = new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.LoadError, Message = AppResources.UnsupportedFileFormat, ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false, 1d);
                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile") && (await unsupportedAlert.Show()).Equals("false"))
                    {
                        IsFilesPageEnabled = true;
                    }
                    return;
                }

                IsFilesPageEnabled = false;
                // Adding a trace when traces already exist asks whether to start a new project or
                // add to the existing one.
                if (filePath.EndsWith(".tdr") && TraceManager.Current.Traces.Any())
                {
                    var filterPage = new CustomFilterPage(new CustomFilterInfo { IsOpenableNewProject = true, IsOpenableExistingProject = true }, null);
                    if (!PageUtil.CanPopupPageOpen("CustomFilterPage"))
                    {
                        IsFilesPageEnabled = true;
                        return;
                    }

                    string option = await filterPage.Show();
                    // Only "newproject" resets the project; "false" cancels, and any other answer
                    // adds the trace to the current project.
                    if (option == "newproject")
                    {
                        // With a loaded project and traces the reset needs confirmation; the saved
                        // and displayed Vp are cleared before NewProject.
                        if (ProjectManager.Current.Project != null && TraceManager.Current.Traces.Any())
                        {
                            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                            {
                                if (!(await new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.NewFile, Message = AppResources.CreateNewFile, ConfirmText = AppResources.Yes, CancelText = AppResources.Cancel, NewEntryText = null, IsDisplayAlert = true }, true, 1d).Show()).Equals("true"))
                                {
                                    IsFilesPageEnabled = true;
                                    return;
                                }
                                Preferences.Set("Vp", string.Empty);
                                TraceManager.DisplayVp = string.Empty;
                                ProjectManager.NewProject();
                            }
                            else
                            {
                                IsFilesPageEnabled = true;
                                return;
                            }
                        }
                        else
                        {
                            TraceManager.DisplayVp = string.Empty;
                            ProjectManager.NewProject();
                        }
                    }
                    else if (option == "false")
                    {
                        IsFilesPageEnabled = true;
                        return;
                    }
                }

                // A progress popup covers parsing; each later exit path pops it before showing an
                // alert or navigating.
                await Application.Current.MainPage.Navigation.PushPopupAsync(new ProgressBarPage(AppResources.Loading), true);
                Preferences.Set("LastFileName", fileName);
                string traceJson;
                if (result == null)
                {
                    traceJson = File.ReadAllText(filePath);
                }
                else
                {
                    using var reader = new StreamReader(await result.OpenReadAsync());
                    traceJson = reader.ReadToEnd();
                }
                await SaveFileToInternal(fileName, filePath, traceJson, type);

                // A null trace means the JSON could not be turned into a trace and is reported as
                // an unsupported format.
                var trace = TraceUtil.GetTrace(new TraceFileInfo { TraceJson = traceJson }, 3000);
                if (trace == null)
                {
                    await Navigation.PopPopupAsync(true);
                    if ((await new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.LoadError, Message = AppResources.UnsupportedFileFormat, ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false, 1d).Show()).Equals("false"))
                    {
                        IsFilesPageEnabled = true;
                    }
                    return;
                }

                // The trace's Vp is formatted and parsed back to a number; a missing cable or Vp
                // gives a failed parse and the invalid-Vp alert.
                bool isVpValid = double.TryParse(TraceUtil.FormatVp(trace?.Cable?.Vp), out double traceVp);
                double? existingVp = TraceManager.Vp;
                if (!isVpValid)
                {
                    if ((await new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.LoadError, Message = AppResources.InvalidVp, ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false, 1d).Show()).Equals("false"))
                    {
                        IsFilesPageEnabled = true;
                        await Navigation.PopPopupAsync(true);
                    }
                    return;
                }

                // A trace whose Vp differs from the project's Vp is refused while the project
                // holds traces; with no traces loaded any Vp is accepted.
                if (existingVp.HasValue && traceVp != existingVp.Value && TraceManager.Current.Traces.Count > 0)
                {
                    await VpsDontMatch(traceVp, existingVp);
                    return;
                }

                TraceManager.VpUnit = "Decimal";
                trace.Trace.IsVisible = true;
                TraceManager.Current.AddTrace(trace);
                TraceManager.Current.SetTraceColors();
                TraceManager.Current.SetEventColors(trace.Trace);
                // Zero scale factors are replaced with 1 so the trace has a non-zero scale.
                if (trace.TheScaleTime == 0d)
                {
                    trace.TheScaleTime = 1d;
                }
                if (trace.TheScaleDb == 0d)
                {
                    trace.TheScaleDb = 1d;
                }

                // These three events tell other pages a trace was added, select it, and request
                // the Vp change without a prompt when it equals the current one.
                _EventAggregator.GetEvent<TraceManagerChangedEvent>().Publish(new TraceManagerChangedEventData { Trace = trace });
                _EventAggregator.GetEvent<TraceSelectedEvent>().Publish(new TraceSelectedEventData { Trace = trace });
                _EventAggregator.GetEvent<VpChangeRequestEvent>().Publish(new VpChangeRequestEventData { NewVp = trace?.Cable?.Vp, PromptIfSame = false });
                await Navigation.PopPopupAsync(true);
                NavigateToMainPage();
            }
            catch (Exception ex)
            {
                var logModel = new LogDataModel { LogTitle = "Read Local File Error", LogDate = DateTime.Now };
                var logs = new List<Logs>();
                logs.Add(new Logs { Key = "Status:", Value = "Failed", StatusId = 401 });
                logs.Add(new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 });
                logModel.Logs = logs;
                LogUtil.AddLog(logModel);
                // The progress popup is popped only when it is on top, so an alert left open by a
                // failed step is not removed by mistake.
                if (PopupNavigation.Instance.PopupStack.LastOrDefault() is ProgressBarPage)
                {
                    await Navigation.PopPopupAsync(true);
                }
                await new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.LoadError, Message = AppResources.UnableToOpenFile, ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false, 1d).Show();
                IsFilesPageEnabled = true;
            }
        }

        /// <summary>
        /// Shares the given files through the system share sheet; a null type or an empty list does
        /// nothing.
        /// </summary>
        public async Task ShareFiles(List<string> filePath, string type)
        {
            if (type == null || filePath.Count <= 0)
            {
                return;
            }

            var paths = new List<string>();
            foreach (string path in filePath)
            {
                // Path.Combine returns the second argument unchanged when it is rooted, so an
                // absolute path passes through as is, while a relative one is resolved under the
                // cache directory.
                paths.Add(Path.Combine(FileSystem.CacheDirectory, path));
            }

            var filesToShare = new List<ShareFile>();
            foreach (string path in paths)
            {
                filesToShare.Add(new ShareFile(path));
            }

            string shareTitle = type == ".tdr" ? "Share tdr files" : type == ".trw" ? "Share trw files" : "Share pdf files";
            // Pops the top popup, normally the progress popup pushed by SelectOptionResult, before
            // the share sheet opens.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Navigation.PopPopupAsync(true);
            }

            await Share.RequestAsync(new ShareMultipleFilesRequest
            {
                Title = shareTitle,
                Files = filesToShare
            });
        }

        /// <summary>
        /// Pops any popup and shows both Vp values, formatted the same way, in a one-button alert.
        /// </summary>
        private async Task VpsDontMatch(double? newVp, double? existingVp)
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Navigation.PopPopupAsync(true);
            }

            var alertData = new CustomAlertData();
            alertData.Title = AppResources.UnableToLoadTrace;
            alertData.Message = AppResources.VpOfTrace + " (" + TraceUtil.FormatVp(newVp) + ") " + AppResources.DoesNotMatchVpOfProject + " (" + TraceUtil.FormatVp(existingVp) + ").";
            alertData.ConfirmText = null;
            alertData.CancelText = AppResources.OK;
            alertData.NewEntryText = null;
            alertData.IsDisplayAlert = true;
            if ((await new CustomAlertPageMobile(alertData, false, 1d).Show()).Equals("false"))
            {
                IsFilesPageEnabled = true;
            }
        }

        /// <summary>
        /// Called with the tab being left; its items lose selection and selectability so the new
        /// tab starts outside selection mode.
        /// </summary>
        public void TabSelectionChange(string previousTab)
        {
            var previousList = previousTab == ".tdr" ? TdrList : previousTab == ".trw" ? TrwList : PdfList;
            foreach (var file in previousList)
            {
                file.IsSelectable = false;
                file.IsSelected = false;
            }
            ShowSelectAll = false;
        }

        /// <summary>
        /// Pops every popup only when no file was selected; FileIsSelected always runs first and
        /// clears any selection as a side effect.
        /// </summary>
        public async Task NavigateToMainPage()
        {
            if (!FileIsSelected() && PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Navigation.PopAllPopupAsync(true);
            }
        }

        /// <summary>
        /// Clears selection and selectability in every list that had a selected item and reports
        /// whether any item was selected before clearing.
        /// </summary>
        public bool FileIsSelected()
        {
            int tdrSelected = TdrList.Count(item => item.IsSelected);
            int trwSelected = TrwList.Count(item => item.IsSelected);
            int pdfSelected = PdfList.Count(item => item.IsSelected);

            if (tdrSelected > 0)
            {
                foreach (var file in TdrList)
                {
                    file.IsSelected = file.IsSelectable = false;
                }
            }
            if (trwSelected > 0)
            {
                foreach (var file in TrwList)
                {
                    file.IsSelected = file.IsSelectable = false;
                }
            }
            if (pdfSelected > 0)
            {
                foreach (var file in PdfList)
                {
                    file.IsSelected = file.IsSelectable = false;
                }
            }

            IsAllFilesSelected = false;
            RaisePropertyChanged(nameof(ShowSelectedNavbarIcons));
            // For example, 2 selected .tdr items and none elsewhere return true after all three
            // lists are cleared.
            return tdrSelected + trwSelected + pdfSelected > 0;
        }

        public void PublishMenuSelectionChangeEvent(MenuSelectionChangeEventData data)
        {
            _EventAggregator.GetEvent<MenuSelectionChangeEvent>().Publish(data);
        }

        /// <summary>
        /// Restores the last tab from preferences, defaulting to 0 (.tdr).
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            SelectedTabIndex = Preferences.Get("SelectedTabIndex", 0);
        }

        /// <summary>
        /// Resets the shared back-button flag that OnNavigatedTo sets on mobile platforms.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            ClsGlobalFlags.controlExitBackFlag = false;
        }

        /// <summary>
        /// Every visit sets the busy state and reloads the lists through CheckStoragePermission, so
        /// returning from another page shows files saved there.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            if (Device.RuntimePlatform != "UWP" && Device.RuntimePlatform != "macOS")
            {
                ClsGlobalFlags.controlExitBackFlag = true;
            }
            IsBusy = true;
            IsFilesPageEnabled = true;
            await CheckStoragePermission();
        }
    }
}

/*
 * Backs the main trace-viewer page. It exposes bindable state for the trace list, graph tabs,
 * Wi-Fi status, Vp and project notes, and it runs the file-menu actions that load traces and open,
 * create, save, share and print projects. Most state lives in the static TraceManager and
 * ProjectManager, which this view model reads and writes, and the constructor hands both of them
 * its Prism event aggregator. A trace change, settings dialog or menu selection publishes an
 * event; the subscribed handler updates those managers and then calls UpdateView or
 * UpdateProperties to raise the changes the page binds to. OnNavigatedTo starts a 3000 ms timer
 * that polls the Wi-Fi state and loads any file the page was opened with, and many click handlers
 * share PopUpUtil.DisableClick as a busy flag so a second tap is ignored while one runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.Constants;
using Common.DependencyServiceInterfaces;
using Common.Localizations;
using Fenberio.TraceViewer.ContentViews;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Events;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Utilities;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TRM.Events;
using TRM.Models;
using TRM.PopupPages;
using TRM.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TRM.ViewModels
{
    /// <summary>
    /// Implements Prism's navigation callbacks so OnNavigatedTo can read the "Info" parameter and
    /// start polling. Most property setters skip notification when the value is unchanged, which is
    /// why UpdateView and the event handlers raise names explicitly after assigning them.
    /// </summary>
    public class MainPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        /// <summary>
        /// Shared with ProjectManager and TraceManager in the constructor; every publish and
        /// subscribe in this class goes through this one aggregator.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;
        private readonly INavigationService _NavigationService;

        #region properties

        public DelegateCommand<TraceFileInfo> LoadTraceCommand { get; private set; }
        public DelegateCommand<NewProjectEventData> NewProjectCommand { get; private set; }
        public DelegateCommand<ProjectFileInfo> OpenProjectCommand { get; private set; }
        public DelegateCommand ImportFromDeviceCommand { get; private set; }
        public DelegateCommand<TraceChangedEventData> TraceChangedCommand { get; private set; }
        /// <summary>
        /// These ICommand properties wrap async methods in Xamarin Command lambdas, so a tap starts
        /// the task but the caller does not wait for it; the DelegateCommand properties above take
        /// typed payloads and can-execute checks.
        /// </summary>
        public ICommand ProjectSettingCommand { get; set; }
        public ICommand SystemSettingCommand { get; set; }
        public ICommand HelpSettingCommand { get; set; }
        public ICommand WiFiSettingCommand { get; set; }
        public ICommand FileMenuOpenCommand { get; set; }
        public ICommand TitleViewTapCommand { get; set; }
        public ICommand SelectAllTapCommand { get; set; }

        /// <summary>
        /// Created by the first OnNavigatedTo and then reused, so returning to the page later does
        /// not start a second polling timer.
        /// </summary>
        private System.Timers.Timer _PollTimer;
        /// <summary>
        /// SystemSettingChanged raises a change notice for ReDrawGraph without assigning it, so
        /// bound views reread the value after settings change.
        /// </summary>
        private bool _ReDrawGraph = false;
        public bool ReDrawGraph
        {
            get => _ReDrawGraph;
            set
            {
                if (_ReDrawGraph == value) return;
                _ReDrawGraph = value;
                RaisePropertyChanged();
            }
        }

        private bool _ShowFileInfo = false;
        public bool ShowFileInfo
        {
            get => _ShowFileInfo;
            set
            {
                if (_ShowFileInfo == value) return;
                _ShowFileInfo = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Reads through to TraceManager.Current.Traces on every access; LoadTrace raises "Traces"
        /// after it adds to or refuses a trace so the list rebinds.
        /// </summary>
        public ObservableCollection<TdrTrace> Traces { 
            get => TraceManager.Current.Traces; 
        }

        public List<string> VpUnitsList { get; set; }

        public string Title {
            // Null when no project is loaded, because both member accesses are null-conditional;
            // UpdateProperties raises it after a project is opened, created or saved.
            get => ProjectManager.Current?.Project?.ProjectName;
        }

        public string WifiSSID {
            // Falls back to the localized Configure label when the stored network info has no
            // SSID; the network info is fetched twice, once for the test and once for the value.
            get => string.IsNullOrEmpty(NetworkUtil.GetNetworkInfo().SSID) ? 
                AppResources.Configure : NetworkUtil.GetNetworkInfo().SSID;
        }

        /// <summary>
        /// Starts from the persisted "IsConnected" preference, so the Wi-Fi icon and colour show
        /// the last known state before the first poll tick.
        /// </summary>
        private bool _WifiConnected = Preferences.Get("IsConnected", false);
        public bool WifiConnected
        {
            get => _WifiConnected;
            // While no Wi-Fi password is stored, the field and the "IsConnected" preference are
            // forced to false whatever is assigned; otherwise the value is persisted as given. For
            // example, after PollTimerElapsed clears the password on a 401 check result, assigning
            // true still leaves the flag false. The four names are raised on every assignment,
            // changed or not, because WifiBackgroundColor, WifiIconMobile and WifiNotConnected are
            // computed from this field.
            set
            {
                if (string.IsNullOrWhiteSpace(Preferences.Get("Password", string.Empty)))
                {
                    Preferences.Set("IsConnected", false);
                    _WifiConnected = false;
                }
                else
                {
                    Preferences.Set("IsConnected", value);
                    _WifiConnected = value;
                }

                RaisePropertyChanged("WifiIconMobile");
                RaisePropertyChanged("WifiNotConnected");
                RaisePropertyChanged("WifiConnected");
                RaisePropertyChanged("WifiBackgroundColor");
            }
        }

        private bool _IsTraceBodyVisible = true;
        public bool IsTraceBodyVisible {
            get => _IsTraceBodyVisible;
            set
            {
                if (_IsTraceBodyVisible == value) return;
                _IsTraceBodyVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The three tab colours start with the disabled resources; UpdateView switches them to the
        /// primary resources once traces exist.
        /// </summary>
        private Color _EventTabFrameColor = (Color)Application.Current.Resources["DisabledTextColor"];
        public Color EventTabFrameColor
        {
            get => _EventTabFrameColor;
            set
            {
                if (_EventTabFrameColor == value) return;
                _EventTabFrameColor = value;
                RaisePropertyChanged();
            }
        }

        private Color _TabFrameBackgroundColor = (Color)Application.Current.Resources["DisabledColor"];
        public Color TabFrameBackgroundColor
        {
            get => _TabFrameBackgroundColor;
            set
            {
                if (_TabFrameBackgroundColor == value) return;
                _TabFrameBackgroundColor = value;
                RaisePropertyChanged();
            }
        }

        private Color _ChartTabFrameColor = (Color)Application.Current.Resources["DisabledTextColor"];
        public Color ChartTabFrameColor
        {
            get => _ChartTabFrameColor;
            set
            {
                if (_ChartTabFrameColor == value) return;
                _ChartTabFrameColor = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Seeded from the current trace count; if Traces is null, the lifted comparison null &gt;
        /// 0 is false, so the graph starts hidden.
        /// </summary>
        private bool _GraphVisibility = TraceManager.Current.Traces?.Count() > 0;
        public bool GraphVisibility {
            get => _GraphVisibility;
            // EmptyFileStatus and IsResetGraphVisible are computed from this value, so their
            // changes are raised together with it.
            set
            {
                if (_GraphVisibility == value) return;
                _GraphVisibility = value;
                RaisePropertyChanged();
                RaisePropertyChanged("EmptyFileStatus");
                RaisePropertyChanged("IsResetGraphVisible");
            }
        }

        public bool EmptyFileStatus {
            get => !GraphVisibility;
        }

        private bool _IsBusy;
        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                if (_IsBusy == value) return;
                _IsBusy = value;
                RaisePropertyChanged();
            }
        }

        public Color WifiBackgroundColor {
            // Looks the colour up in the application resources on each read, choosing the
            // connected or not-connected entry by WifiConnected.
            get => WifiConnected ? 
                (Color)Application.Current.Resources["WifiConnectedColor"] : 
                (Color)Application.Current.Resources["WifiNotConnectedColor"];
        }

        public string WifiIconMobile { 
            // Returns one of two fixed icon strings chosen by WifiConnected; the WifiConnected
            // setter raises this name whenever it runs.
            get => WifiConnected ? "\ue925" : "\ue926";
        }

        public bool WifiNotConnected {
            get => !WifiConnected;
        }

        public string LongTitle {
            // Gives the full project file path, where Title gives the project name; null without a
            // project.
            get => ProjectManager.Current?.Project?.ProjectFilePath;
        }

        /// <summary>
        /// The three unit properties behave as a radio group: assigning false is ignored, and
        /// assigning true sets TraceManager.Units and publishes UnitsChangedEvent. Each getter
        /// compares with TraceManager.Units, so at most one of the three reads true.
        /// </summary>
        public bool IsUnitsNanoseconds
        {
            get { return TraceManager.Units == TraceUtil.Viewport.ViewportUnits.Nanoseconds; }
            set
            {
                if (!value) return;
                TraceManager.Units = TraceUtil.Viewport.ViewportUnits.Nanoseconds;
                _EventAggregator.GetEvent<UnitsChangedEvent>().Publish(new UnitsChangedEventData());
            }
        }

        public bool IsUnitsMetres
        {
            get { return TraceManager.Units == TraceUtil.Viewport.ViewportUnits.Metres; }
            set
            {
                if (!value) return;
                TraceManager.Units = TraceUtil.Viewport.ViewportUnits.Metres;
                _EventAggregator.GetEvent<UnitsChangedEvent>().Publish(new UnitsChangedEventData());
            }
        }

        public bool IsUnitsFeet
        {
            get { return TraceManager.Units == TraceUtil.Viewport.ViewportUnits.Feet; }
            set
            {
                if (!value) return;
                TraceManager.Units = TraceUtil.Viewport.ViewportUnits.Feet;
                _EventAggregator.GetEvent<UnitsChangedEvent>().Publish(new UnitsChangedEventData());
            }
        }

        public bool AllTipsEnabled
        {
            // Reads the static flag on CalloutViewModel; CalloutEnable raises this name only when
            // the change came from a callout.
            get { return CalloutViewModel.AllTipsEnabled; }
        }

        public string ProjectNotes
        {
            // Reading has side effects. A non-null project note is mirrored into the
            // "ProjectNotes" preference and returned; when the note is null but traces are loaded,
            // both the project note and the preference are set to empty text. Every other case
            // returns empty text.
            get
            {
                if (ProjectManager.Current.Project?.ProjectNotes != null)
                {
                    Preferences.Set("ProjectNotes", ProjectManager.Current.Project.ProjectNotes);
                    return ProjectManager.Current.Project.ProjectNotes;
                }
                else if (TraceManager.Current.Traces.Count > 0)
                {
                    ProjectManager.Current.Project.ProjectNotes = string.Empty;
                    Preferences.Set("ProjectNotes", string.Empty);
                }

                return string.Empty;
            }
            // Without a project the assignment is dropped; with one it is written both to the
            // preference and to the project.
            set
            {
                if (ProjectManager.Current.Project != null)
                {                    
                    Preferences.Set("ProjectNotes", value);
                    ProjectManager.Current.Project.ProjectNotes = value;
                }
            }
        }

        private string _VpUnit;
        public string VpUnit
        {
            // Reads as empty while no project is loaded, even when _VpUnit holds a unit. The
            // setter also pushes the unit into TraceManager.VpUnit, which the Vp setter and
            // VpChangeRequest use as the source unit when converting to decimal.
            get
            {
                return ProjectManager.Current.Project != null ? _VpUnit : string.Empty;
            }
            set
            {
                if (_VpUnit != value)
                {
                    TraceManager.VpUnit = value;
                    _VpUnit = value;
                    RaisePropertyChanged("VpUnit");
                }
            }
        }

        public string Vp
        {
            // Stores the raw TraceManager.Vp in the "Vp" preference and returns the text formatted
            // by FormatVp; with no project it returns empty text and writes nothing.
            get
            {
                if (ProjectManager.Current.Project != null)
                {
                    Preferences.Set("Vp", TraceManager.Vp.ToString());
                    return TraceUtil.FormatVp(TraceManager.Vp);
                }

                return string.Empty;
            }
            // While a project is loaded, text that does not parse is ignored and nothing changes.
            // A parsed number is converted from the current VpUnit to decimal, shown through
            // DisplayVp, and stored in TraceManager.Vp only after a round trip through FormatVp
            // and double.Parse, so Vp holds the formatted precision rather than the raw parse.
            set
            {
                double value1 = 1.0;

                if (ProjectManager.Current.Project is not null && !double.TryParse(value, out value1))
                {
                    return;
                }

                value1 = TraceManager.ConvertVp(value1, VpUnit, "Decimal");
                TraceManager.DisplayVp = TraceUtil.FormatVp(value1);

                // The preference is written only when it is still empty; both branches leave
                // TraceManager.Vp at the same rounded value.
                if (string.IsNullOrWhiteSpace(Preferences.Get("Vp", string.Empty)))
                {
                    var vpValue = TraceUtil.FormatVp(value1);
                    Preferences.Set("Vp", vpValue);
                    TraceManager.Vp = double.Parse(vpValue);
                }
                else
                {
                    TraceManager.Vp = double.Parse(TraceUtil.FormatVp(value1));
                }
            }
        }

        public string XLabelCount
        {
            get { return TraceManager.XLabelCount.ToString(); }
            // Text is parsed as a double and then truncated toward zero, so "7.9" gives 7 labels;
            // text that does not parse leaves the count unchanged.
            set
            {
                double value1 = 10.0;

                if (!double.TryParse(value, out value1))
                {
                    return;
                }

                TraceManager.XLabelCount = (int)value1;
            }
        }

        public bool ShowGridlines
        {
            get { return TraceManager.ShowGridlines; }
            // Each assignment publishes a Noop TraceChangedEvent through UpdateTraces, which
            // reaches TraceChangedEventHandler here as well as any other subscriber.
            set
            {
                TraceManager.ShowGridlines = value;
                UpdateTraces();
            }
        }

        public string HeaderNotes
        {
            // Reading requires a loaded project. The setter always writes the static
            // ProjectManager.HeaderNotes and writes the project copy only when a project exists;
            // FooterNotes follows the same pattern.
            get
            {
                return ProjectManager.Current.Project.HeaderNotes; 
            }
            set
            {
                ProjectManager.HeaderNotes = value;

                if (ProjectManager.Current.Project != null)
                {
                    ProjectManager.Current.Project.HeaderNotes = value;
                }
            }
        }

        public string FooterNotes
        {
            get
            {
                return ProjectManager.Current.Project.FooterNotes;
            }
            set
            {
                ProjectManager.FooterNotes = value;

                if (ProjectManager.Current.Project != null)
                {
                    ProjectManager.Current.Project.FooterNotes = value;
                }
            }
        }

        public bool FullGraphVisibility
        {
            // True only on platforms other than Android and iOS; FullGraphColumnWidth matches it
            // by giving the full graph column zero absolute width on those two and three star
            // units elsewhere.
            get => Device.RuntimePlatform != Device.Android && Device.RuntimePlatform != Device.iOS;
        }

        public int DetailGraphViewColumnSpan
        {
            // These three grid values follow TraceManager.IsTraceListExpanded. When expanded, the
            // list starts at row 0 and spans two rows while the detail graph takes one column;
            // when collapsed, the list sits alone in row 1 and the graph spans two columns.
            // TraceListExpansionChanged raises all three.
            get => TraceManager.IsTraceListExpanded ? 1 : 2;
        }

        public int TraceListViewRow
        {
            get => TraceManager.IsTraceListExpanded ? 0 : 1;
        }

        public int TraceListViewRowSpan
        {
            get => TraceManager.IsTraceListExpanded ? 2 : 1;
        }

        public GridLength FullGraphColumnWidth
        {
            get => Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS ?
                new GridLength(0, GridUnitType.Absolute) : new GridLength(3, GridUnitType.Star);
        }

        private TdrTrace _SelectedTrace;
        public TdrTrace SelectedTrace
        {
            get => _SelectedTrace;
            // Mirrors the selection into TraceManager.Current.SelectedTrace, so code that reads
            // the manager acts on the same trace as this page.
            set
            {
                if (_SelectedTrace != value)
                {
                    _SelectedTrace = value;
                    TraceManager.Current.SelectedTrace = _SelectedTrace;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Evaluated through DeviceUtil on every access, not stored.
        /// </summary>
        private bool _IsSmallDevice => DeviceUtil.IsASmallDevice();
        public double TabOneWidth
        {
            // A small device gets 68; otherwise iOS gets 90 and other platforms 80. TabTwoWidth is
            // 46 on a small device and 56 elsewhere.
            get => _IsSmallDevice ? 68 : Device.RuntimePlatform == Device.iOS ? 90 : 80;
        }

        public double TabTwoWidth
        {
            get => _IsSmallDevice ? 46 : 56;
        }

        private bool _IsSelectAllVisible;
        public bool IsSelectAllVisible
        {
            get => _IsSelectAllVisible;
            // IsResetGraphVisible and ChartOrTracePage are raised on every assignment, changed or
            // not, because they also depend on GraphVisibility.
            set
            {
                if (_IsSelectAllVisible != value)
                {
                    _IsSelectAllVisible = value;
                    RaisePropertyChanged();
                }

                RaisePropertyChanged("IsResetGraphVisible");
                RaisePropertyChanged("ChartOrTracePage");
            }
        }

        public bool IsResetGraphVisible
        {
            // True only when traces exist and the select-all control is hidden; ChartOrTracePage
            // then shows the Chart label, and otherwise the Trace label.
            get => !IsSelectAllVisible && GraphVisibility;
        }

        public string ChartOrTracePage
        {
            get => IsResetGraphVisible ? AppResources.Chart : AppResources.Trace;
        }

        private ProjectFileInfo _Info;
        public ProjectFileInfo Info
        {
            // Holds a file passed in the "Info" navigation parameter until OnNavigatedTo loads it
            // and clears the backing field directly.
            get => _Info;
            set
            {
                if (_Info == value) return;
                _Info = value;
                RaisePropertyChanged();
            }
        }

        private bool _ExportPdf;
        public bool ExportPdf
        {
            // Set to true by the print menu actions when traces are loaded, raising a change for
            // the bound view.
            get => _ExportPdf;
            set
            {
                if (_ExportPdf == value) return;
                _ExportPdf = value;
                RaisePropertyChanged();
            }
        }

        private bool _PageViewVisibility = true;
        public bool PageViewVisibility
        {
            // Driven by MainPageVisibilityEvent through SetContentVisibility.
            get => _PageViewVisibility;
            set
            {
                if (_PageViewVisibility == value) return;
                _PageViewVisibility = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        public MainPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;
            _NavigationService = navigationService;

            // The managers receive the aggregator before any command or subscription is set up.
            // Only LoadTrace, OpenProject and TraceChanged get can-execute checks, and each of
            // those returns true.
            ProjectManager.EventAggregator = _EventAggregator;
            TraceManager.EventAggregator = _EventAggregator;

            LoadTraceCommand = new DelegateCommand<TraceFileInfo>(LoadTrace, CanLoadTrace);
            OpenProjectCommand = new DelegateCommand<ProjectFileInfo>(OpenProject, CanOpenProject);
            NewProjectCommand = new DelegateCommand<NewProjectEventData>(NewProject);
            ImportFromDeviceCommand = new DelegateCommand(ImportFromDevice);
            TraceChangedCommand = new DelegateCommand<TraceChangedEventData>(TraceChanged, CanTraceChanged);
            SystemSettingCommand = new Command(async () => await SystemSetting());
            ProjectSettingCommand = new Command(async () => await ProjectSetting());
            HelpSettingCommand = new Command(async () => await HelpSetting());
            WiFiSettingCommand = new Command(async () => await WiFiSetting());
            FileMenuOpenCommand = new Command(async () => await ShowMenuForUwp());
            TitleViewTapCommand = new Command(TitleViewTapped);
            SelectAllTapCommand = new Command(SelectAllTapped);

            // Subscriptions without a thread option run on the publisher's thread and are held
            // weakly by Prism; the ones with ThreadOption.UIThread and true are marshalled to the
            // UI thread and keep a strong reference to this view model.
            _EventAggregator.GetEvent<TraceChangedEvent>().Subscribe(TraceChangedEventHandler);
            _EventAggregator.GetEvent<TraceListExpansionChangedEvent>().Subscribe(TraceListExpansionChanged);
            _EventAggregator.GetEvent<VpChangeRequestEvent>().Subscribe(VpChangeRequest);
            _EventAggregator.GetEvent<CalloutEnableEvent>().Subscribe(CalloutEnable);
            _EventAggregator.GetEvent<SystemSettingEvent>().Subscribe(SystemSettingChanged, ThreadOption.UIThread ,true);
            _EventAggregator.GetEvent<ProjectSettingEvent>().Subscribe(ProjectSettingChanged, ThreadOption.UIThread, true);
            _EventAggregator.GetEvent<NewProjectEvent>().Subscribe(NewProjectSubscribe);
            _EventAggregator.GetEvent<TraceLoadingEvent>().Subscribe(LoadingTrace, ThreadOption.UIThread, true);
            _EventAggregator.GetEvent<MenuSelectionChangeEvent>().Subscribe(MenuSelectionChange);
            _EventAggregator.GetEvent<ResetNetworkRequestEvent>().Subscribe(ResetWifiRequest, ThreadOption.UIThread, true);
            _EventAggregator.GetEvent<MainPageVisibilityEvent>().Subscribe(SetContentVisibility, ThreadOption.UIThread, true);
            _EventAggregator.GetEvent<ExitAlertEvent>().Subscribe(DisplayExitAlert, ThreadOption.UIThread, true);
        }

        /// <summary>
        /// Loads one trace. It parses the trace, refuses it when its Vp differs from the project's
        /// while traces are already loaded, and otherwise adds it, colours it, selects it and
        /// publishes the change events.
        /// </summary>
        private async void LoadTrace(TraceFileInfo traceFileInfo)
        {
            // read trace from json
            var trace = TraceUtil.GetTrace(traceFileInfo, 3000);
            // A null result means the data could not be read as a trace; the user sees an
            // unsupported-format popup and nothing is added.
            if (trace == null)
            {
                // notify the user about the failure
                await new CustomAlertPageMobile(
                    new CustomAlertData
                        {
                            Title = AppResources.LoadError,
                            Message = AppResources.UnsupportedFileFormat,
                            ConfirmText = null,
                            CancelText = AppResources.Cancel,
                            NewEntryText = null,
                            IsDisplayAlert = true
                        },
                    false).Show();
                return;
            }

            // The nullable comparison treats a trace without a cable, whose Vp is null, as a
            // mismatch against a set project Vp. For example, with one trace loaded at 0.66 a new
            // trace at 0.70 is refused with an alert, but with no traces loaded the same trace is
            // accepted and its Vp becomes the project's.
            double? newTraceVp = trace?.Cable?.Vp;
            double? existingVp = TraceManager.Vp;
            if (existingVp != null && newTraceVp != existingVp)
            {
                if (TraceManager.Current.Traces.Count > 0)
                {
                    await VpsDontMatch(newTraceVp, existingVp);
                    RaisePropertyChanged("Traces");
                    return;
                }
            }

            // The unit is reset to Decimal before the VpChangeRequestEvent below, so
            // VpChangeRequest converts the trace's Vp from Decimal to Decimal.
            TraceManager.VpUnit = "Decimal";

            // show the trace
            trace.Trace.IsVisible = true;
            TraceManager.Current.AddTrace(trace);
            TraceManager.Current.SetTraceColors();
            TraceManager.Current.SetEventColors(trace.Trace);

            // A zero time or dB scale is replaced with 1, so the added trace never keeps a zero
            // scale.
            if (trace.TheScaleTime == 0) trace.TheScaleTime = 1;
            if (trace.TheScaleDb == 0) trace.TheScaleDb = 1;

            // set the main page vm's selected trace
            // this ensures that the most recently loaded trace will always be selected,
            // which is what the user will usually want in, e.g. unzoom will operate on the SelectedTrace
            SelectedTrace = trace;

            // publish events
            var tmcData = new TraceManagerChangedEventData { Trace = trace };
            // Three events go out in order: the manager change, the selection, and a Vp request
            // with PromptIfSame false. The VpChangeRequest handler in this class picks up the last
            // one and ends by publishing a Noop redraw.
            _EventAggregator.GetEvent<TraceManagerChangedEvent>().Publish(tmcData);
            var sceData = new TraceSelectedEventData { Trace = trace };
            _EventAggregator.GetEvent<TraceSelectedEvent>().Publish(sceData);
            var vcData = new VpChangeRequestEventData { NewVp = trace?.Cable?.Vp, PromptIfSame = false };
            _EventAggregator.GetEvent<VpChangeRequestEvent>().Publish(vcData);

            RaisePropertyChanged("Traces");
        }

        private bool CanLoadTrace(TraceFileInfo traceFileInfo)
        {
            return true;
        }

        private void OpenProject(ProjectFileInfo projectFileInfo)
        {
            // Loads the project into ProjectManager, then raises the title, Vp and notes bindings
            // through UpdateProperties.
            ProjectManager.GetProject(projectFileInfo);
            UpdateProperties();
        }

        private bool CanOpenProject(ProjectFileInfo projectFile)
        {
            return true;
        }

        private void NewProject(NewProjectEventData data)
        {
            // Publishing NewProjectEvent reaches NewProjectSubscribe in this class, which runs
            // UpdateView, before UpdateProperties refreshes the project texts.
            _EventAggregator.GetEvent<NewProjectEvent>().Publish(data);
            UpdateProperties();
        }

        private async void ImportFromDevice()
        {
            // With a stored SSID and password, this shows a progress popup, connects Wi-Fi when
            // not yet connected, and hands off to RemoteData, which opens the remote file list or
            // shows an error. Without those credentials it opens the Wi-Fi settings page.
            // DisableClick is held for the whole run, so repeated taps return at once.
            if (Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick) return;
            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = true;
            var networkInfo = NetworkUtil.GetNetworkInfo();
            if (networkInfo != null && !string.IsNullOrEmpty(networkInfo.SSID) && !string.IsNullOrEmpty(networkInfo.Password))
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new 
                    ProgressBarPage(AppResources.Loading));

                if (!await NetworkUtil.IsConnected())
                {
                    await DependencyService.Get<INetworkService>().ConnectWifi(NetworkUtil.GetNetworkInfo().SSID, NetworkUtil.GetNetworkInfo().Password);
                }

                await RemoteData();
            }
            else
            {
                if (PageUtil.CanPopupPageOpen("WiFiSettingPage"))
                {
                    await _NavigationService.NavigateAsync("WiFiSettingPage");
                }
            }

            CustomAlertPage.AllowExitPopUp = true;
            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = false;
        }

        private void TraceChanged(TraceChangedEventData data)
        {
            // The command only relays its argument as a TraceChangedEvent, which comes back to
            // TraceChangedEventHandler.
            _EventAggregator.GetEvent<TraceChangedEvent>().Publish(data);
        }

        private bool CanTraceChanged(TraceChangedEventData data)
        {
            return true;
        }

        private async Task SystemSetting()
        {
            if (PageUtil.CanPopupPageOpen("SystemSettingPage"))
            {
                await _NavigationService.NavigateAsync("SystemSettingPage");
                _EventAggregator.GetEvent<SystemSettingEvent>().Subscribe(SystemSettingChanged);
            }
        }

        private async Task ProjectSetting()
        {
            if (PageUtil.CanPopupPageOpen("ProjectSettingPage"))
            {
                // The current project notes are copied to the "ProjectNotes" preference before the
                // settings page opens; this step needs a loaded project.
                Preferences.Set("ProjectNotes", ProjectManager.Current.Project.ProjectNotes);
                await _NavigationService.NavigateAsync("ProjectSettingPage");
            }
        }

        private async Task HelpSetting()
        {
            if (PageUtil.CanPopupPageOpen("HelpSettingPage"))
            {
                await _NavigationService.NavigateAsync("HelpSettingPage");
            }
        }

        public void PublishPopupEvent(bool showSelectAll, bool showInfoTrace = false)
        {
            // The title tap and the Wi-Fi button pass false and the select-all tap passes true;
            // the flags travel in PopupOpenEventData to the PopupOpenEvent subscribers.
            var popupOpenEventData = new PopupOpenEventData
            {
                ShowSelectAll = showSelectAll,
                ShowInfoTrace = showInfoTrace
            };

            _EventAggregator.GetEvent<PopupOpenEvent>().Publish(popupOpenEventData);
        }

        private async Task WiFiSetting() {
            // On UWP this navigates straight to the Wi-Fi page. On other platforms it first
            // requests location-when-in-use permission and branches on the result. Granted with
            // location on opens the page; granted with location off, or a disabled permission,
            // shows an alert whose confirm opens the device settings; denied shows an explanation;
            // any other status shows a general request. Each refusal and any exception is written
            // to the log.
            PublishPopupEvent(false);
            if (PageUtil.CanPopupPageOpen("WiFiSettingPage"))
            {
                if (Device.RuntimePlatform == Device.UWP && 
                    PageUtil.CanPopupPageOpen("WiFiSettingPage"))
                {
                    await _NavigationService.NavigateAsync("WiFiSettingPage");
                }
                else
                {
                    try
                    {
                        var logModel = new LogDataModel();
                        logModel.LogTitle = "Location Permission for Wi-Fi";
                        logModel.LogDate = System.DateTime.Now;
                        var logs = new List<Logs>();

                        var permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                        if (permission == PermissionStatus.Granted)
                        {
                            var isEnabled = DependencyService.Get<IGpsService>().GpsStatus();
                            if (!isEnabled)
                            {
                                logs.Add(new Logs { Key = "Error:", Value = "Location is turned off.", StatusId = 401 });
                                logModel.Logs = logs;
                                LogUtil.AddLog(logModel);

                                // The message differs by platform: Android gets one sentence
                                // naming the app, and other platforms get four numbered steps
                                // joined by newlines.
                                var customAlert = new CustomAlertPageMobile(
                                    new CustomAlertData
                                    {
                                        Title = AppResources.LocationPermission,
                                        Message = Device.RuntimePlatform == Device.Android ? AppResources.Allow + " " + AppInfo.Name + " " + AppResources.LocationAllow :
                                            "1. " + AppResources.OpenSetting + "\n2. " + AppResources.SelectPrivacy + "\n3. " + AppResources.SelectLocationServices + "\n4. " + AppResources.TurnOnLocationServices,
                                        ConfirmText = AppResources.Allow,
                                        CancelText = AppResources.DontAllow,
                                        NewEntryText = null,
                                        IsDisplayAlert = true
                                    },
                                    true, 1.2);
                                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                                {
                                    var value = await customAlert.Show();

                                    // Only a "true" answer from the popup opens the device
                                    // settings; any other answer just ends the flow.
                                    if (value.Equals("true"))
                                    {
                                        DependencyService.Get<IGpsService>().OpenSettings();
                                        return;
                                    }
                                }

                                return;
                            }

                            // The current connection flag is persisted before the Wi-Fi page
                            // opens, so the preference matches the bound state.
                            Preferences.Set("IsConnected", WifiConnected);     
                            await ShowWifiSetting();
                            return;
                        }
                        else if (permission == PermissionStatus.Disabled)
                        {
                            logs.Add(new Logs { Key = "Error:", Value = "Location permission is disabled.", StatusId = 401 });
                            logModel.Logs = logs;
                            LogUtil.AddLog(logModel);

                            var customAlert = new CustomAlertPageMobile(
                                       new CustomAlertData
                                       {
                                           Title = AppResources.LocationPermission,
                                           Message = Device.RuntimePlatform == Device.Android ? AppResources.Allow + " " + AppInfo.Name + " " + AppResources.LocationAllow : 
                                           "1. " + AppResources.OpenSetting + "\n2. " + AppResources.SelectPrivacy + "\n3. " + AppResources.SelectLocationServices + "\n4. " + AppResources.TurnOnLocationServices,
                                           ConfirmText = AppResources.OK,
                                           CancelText = AppResources.Cancel,
                                           NewEntryText = null,
                                           IsDisplayAlert = true
                                       },
                                       true, 1.2);
                            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                            {
                                var value = await customAlert.Show();

                                if (value.Equals("true"))
                                {
                                    DependencyService.Get<IGpsService>().OpenSettings();
                                    return;
                                }
                            }

                            return;
                        }
                        else
                        {
                            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = false;

                            if (permission == PermissionStatus.Denied)
                            {
                                var customAlert = new CustomAlertPageMobile(
                                       new CustomAlertData
                                       {
                                           Title = AppResources.LocationPermission,
                                           Message = AppResources.LocationPermissionDeniedMessage,
                                           ConfirmText = null,
                                           CancelText = AppResources.OK,
                                           NewEntryText = null,
                                           IsDisplayAlert = true
                                       },
                                       false, 1.2);
                                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                                {
                                    await customAlert.Show();
                                }

                                logs.Add(new Logs { Key = "Error:", Value = "Location permission is denied by user.", StatusId = 401 });
                            }
                            else
                            {
                                // The permission status name is appended to the log text, so the
                                // log records which status other than granted, disabled or denied
                                // came back.
                                logs.Add(new Logs { Key = "Error:", Value = "Location permission is needed." + permission.ToString(), StatusId = 401 });
                                var customAlert = new CustomAlertPageMobile(
                                       new CustomAlertData
                                       {
                                           Title = AppResources.LocationPermission,
                                           Message = AppResources.LocationPermissionMessage,
                                           ConfirmText = null,
                                           CancelText = AppResources.OK,
                                           NewEntryText = null,
                                           IsDisplayAlert = true
                                       },
                                       false, 1d);
                                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                                {
                                    await customAlert.Show();
                                }
                            }
                            logModel.Logs = logs;
                            LogUtil.AddLog(logModel);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure anywhere in the permission flow, including in the dependency
                        // services, is logged with its message and not rethrown.
                        var logModel = new LogDataModel
                        {
                            LogTitle = "Location Permission for Wi-Fi Error",
                            LogDate = System.DateTime.Now
                        };
                        var logs = new List<Logs>
                        {
                            new Logs { Key = "Error:", Value = "Unsuccessful", StatusId = 401 },
                            new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 }
                        };
                        logModel.Logs = logs;
                        LogUtil.AddLog(logModel);
                    }
                }
            }
        }

        private async Task ShowMenu(List<MenuClass> data)
        {
            if (PageUtil.CanPopupPageOpen("CustomMenuPage"))
            {
                // Hands the menu items to CustomMenuPage as the "MenuData" navigation parameter,
                // inside a NavigationPage.
                var navigationParams = new NavigationParameters();
                navigationParams.Add("MenuData", data);
                await _NavigationService.NavigateAsync("NavigationPage/CustomMenuPage", navigationParams);
            }
        }

        private async Task ShowWifiSetting()
        {
            if (PageUtil.CanPopupPageOpen("WiFiSettingPage"))
            {
                // Unlike the UWP path in WiFiSetting, this opens the Wi-Fi page wrapped in a
                // NavigationPage.
                await _NavigationService.NavigateAsync($"NavigationPage/WiFiSettingPage");
            }
        }

        private void TitleViewTapped()
        {
            // The title tap and the select-all tap differ only in the ShowSelectAll flag they
            // publish.
            PublishPopupEvent(false);
        }

        private void SelectAllTapped()
        {
            PublishPopupEvent(true);
        }

        /// <summary>
        /// Applies a trace change from other views, then refreshes visibility and tab colours. A Noop
        /// (zoom or refresh) needs no work here beyond that.
        /// </summary>
        private void TraceChangedEventHandler(TraceChangedEventData data)
        {
            // trigger property changed event when trace setting changed
            switch (data?.Operation)
            {
                // A null data object matches no case, so only UpdateView runs. Update makes the
                // trace raise a "Trace" change so its bindings reread it, and Delete removes the
                // trace from TraceManager before the view recounts traces.
                case TraceChangedEventData.TraceOperation.Update:
                    data.Trace.TriggerPropertyChanged("Trace");
                    break;
                case TraceChangedEventData.TraceOperation.Delete:
                    TraceManager.Current.RemoveTrace(data.Trace);
                    break;
                case TraceChangedEventData.TraceOperation.Noop:
                    break;
            }

            // Runs after every operation, so deleting the last trace hides the graph and switches
            // the tabs back to their disabled colours.
            UpdateView();
        }

        private void TraceListExpansionChanged()
        {
            // All three grid properties are computed from TraceManager.IsTraceListExpanded when
            // read, so raising their names is enough to relayout.
            RaisePropertyChanged("DetailGraphViewColumnSpan");
            RaisePropertyChanged("TraceListViewRow");
            RaisePropertyChanged("TraceListViewRowSpan");
        }

        /// <summary>
        /// Converts the requested Vp from the current unit to decimal and resets the unit to
        /// decimal. A null NewVp (a trace without a cable) keeps the current Vp.
        /// </summary>
        private void VpChangeRequest(VpChangeRequestEventData data)
        {
            if (data.NewVp == null) return;
            // update the view model
            TraceManager.Vp = TraceManager.ConvertVp((double)data.NewVp, TraceManager.VpUnit, "Decimal");
            // VpUnit is set through the property, so _VpUnit and TraceManager.VpUnit both become
            // Decimal. The Vp assignment that follows parses the new value, converts it from
            // Decimal to Decimal and stores it rounded through FormatVp, and it writes the
            // preference if that was empty.
            VpUnit = "Decimal";
            TraceManager.VpUnit = "Decimal";
            Vp = TraceManager.Vp.ToString();
            RaisePropertyChanged("Vp");
            RaisePropertyChanged("VpUnit");
            // Publishes a Noop TraceChangedEvent, which comes back to TraceChangedEventHandler and
            // runs UpdateView.
            UpdateTraces();
        }

        private void CalloutEnable(CalloutEnableEventData data)
        {
            // Only changes that start in a callout are reflected here; EnableAllTips publishes
            // with FromCallout false, so this handler ignores publishes from this view model.
            if (data.FromCallout)
            {
                RaisePropertyChanged("AllTipsEnabled");
            }
        }

        private void SystemSettingChanged(SystemSettingData data)
        {
            // Applies the settings dialog result in a fixed order. Gridlines come first and
            // publish a Noop redraw; then come the three unit flags, where only a true flag takes
            // effect, so if several are true the last one, nanoseconds, wins; then the label count
            // and tips. Each unit flag that is true publishes its own UnitsChangedEvent. The names
            // are raised afterwards because the gridline, unit and label setters raise nothing
            // themselves.
            ShowGridlines = data.ShowGridlines;
            IsUnitsFeet = data.IsUnitsFeet;
            IsUnitsMetres = data.IsUnitsMetres;
            IsUnitsNanoseconds = data.IsUnitsNanoseconds;
            XLabelCount = data.XLabelCount;
            EnableAllTips(data.AllTipsEnabled);

            RaisePropertyChanged("ReDrawGraph");
            RaisePropertyChanged("ShowGridlines");
            RaisePropertyChanged("IsUnitsFeet");
            RaisePropertyChanged("IsUnitsMetres");
            RaisePropertyChanged("IsUnitsNanoseconds");
            RaisePropertyChanged("XLabelCount");
            RaisePropertyChanged("GraphVisibility");
        }

        private void ProjectSettingChanged(ProjectSettingData data)
        {
            // The notes are always applied. The Vp block runs only when the dialog sent a Vp: the
            // unit is applied first, the Vp itself is assigned only when that unit is Decimal, and
            // DisplayVp is set from the sent text in either case. data.Vp must parse as a double,
            // because only emptiness is checked before double.Parse.
            ProjectNotes = data.ProjectNotes;
            HeaderNotes = data.HeaderNotes;
            FooterNotes = data.FooterNotes;

            if (!string.IsNullOrEmpty(data.Vp))
            {
                VpUnit = data.VpUnit;
                if (VpUnit == "Decimal")
                {
                    Vp = data.Vp;
                }

                TraceManager.DisplayVp = TraceUtil.FormatVp(double.Parse(data.Vp));

                UpdateTraces();

                RaisePropertyChanged("Vp");
                RaisePropertyChanged("VpUnit");
            }

            RaisePropertyChanged("ProjectNotes");
            RaisePropertyChanged("HeaderNotes");
            RaisePropertyChanged("FooterNotes");
        }

        private void NewProjectSubscribe(NewProjectEventData data)
        {
            UpdateView();
        }

        private void LoadingTrace(TraceLoadingEventData data)
        {
            // The busy flag follows the loading event, and the view is refreshed both when loading
            // starts and when it ends.
            IsBusy = data.IsLoading;
            UpdateView();
        }

        private void MenuSelectionChange(MenuSelectionChangeEventData data)
        {
            UpdateView();
            UpdateProperties();
        }

        private void ResetWifiRequest(ResetNetworkRequestEventData data)
        {
            // Assigning false also persists "IsConnected" as false through the setter; WifiSSID is
            // raised so the label is recomputed from the stored network info.
            WifiConnected = false;
            RaisePropertyChanged("WifiConnected");
            RaisePropertyChanged("WifiSSID");
            RaisePropertyChanged("WifiBackgroundColor");
            RaisePropertyChanged("WifiIconMobile");

        }

        private void SetContentVisibility(MainPageVisibilityEventData data)
        {
            PageViewVisibility = data.Visibility;
        }

        private async void DisplayExitAlert(ExitAlertEventData data)
        {
            // Only a request with ShowAlert set opens the exit confirmation.
            if (data.ShowAlert)
            {
                await MainPageClose();
            }
        }

        #region methods
        private async Task ShowMenuForUwp()
        {
            // Builds the six-item desktop file menu and pushes it as a popup. The resource strings
            // hold a literal backslash-n sequence, which is replaced with a space here, so text
            // written as A\nB reads "A B". DisableClick is released once the push completes, so
            // each menu item's own guard finds it cleared.
            if (Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick) return;
            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = true;

            var data = new List<MenuClass>
            {
                new MenuClass {Id = 0, Name = AppResources.New, Icon = "\ue817", AutomationId="BtnFileNew", ClickEvent = new Command(async () => await FileNewClickedUWP())},
                new MenuClass {Id = 0, Name = AppResources.OpenTDRFile.Replace("\\n", " "), Icon = "\ue922", AutomationId="BtnFileOpenTdr", ClickEvent = new Command(async () => await FileOpenTDRClicked())},
                new MenuClass {Id = 0, Name = AppResources.OpenTRWFile.Replace("\\n", " "), Icon = "\ue924", AutomationId="BtnFileOpenTrw", ClickEvent = new Command(async () => await FileOpenTRWClickedUWP())},
                new MenuClass {Id = 0, Name = AppResources.ImportFromDevice.Replace("\\n", " "), Icon = "\ue90e", AutomationId="BtnImportFromDevice", ClickEvent = new Command(async () => await FileImportClickedUWP())},
                new MenuClass {Id = 0, Name = AppResources.SaveProject.Replace("\\n", " "), Icon = "\ue91f", AutomationId="BtnFileSave", ClickEvent = new Command(async () => await FileSaveClicked())},
                new MenuClass {Id = 0, Name = AppResources.PrintToPDF.Replace("\\n", " "), Icon = "\ue811", AutomationId="BtnFilePdf", ClickEvent = new Command(async () => await ExportPDFClickedUWP())}
            };

            if (PageUtil.CanPopupPageOpen("CustomMenuPage"))
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomMenuPage(data));
            }

            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = false;
        }

        public async Task ShowMenuForMobile()
        {
            // With traces loaded the menu has six entries, including save, print and share; with
            // none it offers only adding a trace and opening a project. The full menu turns the
            // backslash-n sequences into real line breaks, while the short menu turns them into
            // spaces.
            if (GraphVisibility)
            {
                var data = new List<MenuClass>
                {
                    new MenuClass {Id = 0, Name = AppResources.AddTraceFile.Replace("\\n", "\n"), Icon = "\ue922", AutomationId="BtnFileOpenTdr", ClickEvent = new Command(async () => await FileOpenTDRClicked())},
                    new MenuClass {Id = 0, Name = AppResources.OpenProject.Replace("\\n", "\n"), Icon = "\ue924", AutomationId="BtnFileOpenTrw", ClickEvent = new Command(async () => await FileOpenTRWClickedMobile())},
                    new MenuClass {Id = 0, Name = AppResources.NewProject.Replace("\\n", "\n"), Icon = "\ue801", AutomationId="BtnFileNew",ClickEvent = new Command(async () => await FileNewClickedMobile())},
                    new MenuClass {Id = 0, Name = AppResources.SaveProject.Replace("\\n", "\n"), Icon = "\ue91f", AutomationId="BtnFileSave", ClickEvent = new Command(async () => await FileSaveClicked())},
                    new MenuClass {Id = 0, Name = AppResources.PrintToPDF.Replace("\\n", "\n"), Icon = "\ue811", AutomationId="BtnFilePdf", ClickEvent = new Command(async () => await ExportPDFClickedMobile())},
                    new MenuClass {Id = 0, Name = "Share\nProject", Icon = "\ue943", AutomationId="BtnShareProject", ClickEvent = new Command(async () => await ShareClickedMobile())}
                };

                await ShowMenu(data);
            }
            else
            {
                var data = new List<MenuClass>
                {
                    new MenuClass {Id = 0, Name = AppResources.AddTraceFile.Replace("\\n", " "), Icon = "\ue922", AutomationId="BtnFileOpenTdr", ClickEvent = new Command(async () => await FileOpenTDRClicked())},
                    new MenuClass {Id = 0, Name = AppResources.OpenProject.Replace("\\n", " "), Icon = "\ue924", AutomationId="BtnFileOpenTrw", ClickEvent = new Command(async () => await FileOpenTRWClickedMobile())},
                };
                await ShowMenu(data);
            }            
        }

        public void UpdateTraces()
        {
            // A Noop operation asks every TraceChangedEvent subscriber to refresh without changing
            // any trace; in this class it ends in UpdateView.
            var data = new TraceChangedEventData
            {
                Operation = TraceChangedEventData.TraceOperation.Noop
            };

            _EventAggregator.GetEvent<TraceChangedEvent>().Publish(data);
        }

        void EnableAllTips(bool enabled)
        {
            // Marked FromCallout false, so the CalloutEnable handler in this class does not react
            // to its own publish.
            _EventAggregator
                      .GetEvent<CalloutEnableEvent>()
                      .Publish(new CalloutEnableEventData { Enable = enabled, FromCallout = false });
        }

        private async Task FileNewClickedUWP()
        {
            if (Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick) return;
            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = true;

            // Asks for confirmation only when a project exists and has traces, and pops the menu
            // popup before showing it. On the other paths the new project is created at once, and
            // NewProject pops any popup still open.
            if (ProjectManager.Current.Project != null)
            {
                if (TraceManager.Current.Traces?.Count() > 0)
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();

                    if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                    {
                        var customAlert = new CustomAlertPage(
                           new CustomAlertData
                           {
                               Title = AppResources.Confirmation,
                               Message = AppResources.CreateNewFile,
                               IsConfirmBtnVisible = true
                           });

                        var value = await customAlert.Show();

                        if (value == "true")
                        {                            
                            NewProject();
                        }
                    }
                }
                else
                {
                    NewProject();
                }
            }
            else
            {
                NewProject();
            }

            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = false;
        }

        private async void NewProject()
        {
            // ProjectManager is reset first; then NewProjectCommand publishes NewProjectEvent, so
            // subscribers see the new project. After that DisplayVp is cleared and the project
            // texts are raised.
            ProjectManager.NewProject();
            NewProjectCommand.Execute(new NewProjectEventData());
            TraceManager.DisplayVp = string.Empty;
            UpdateProperties();

            if(PopupNavigation.Instance.PopupStack.Any())
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync();
            }
        }

        private async Task FileOpenTDRClicked()
        {
            // The menu is popped before the DisableClick guard is checked, so the menu closes even
            // when the click is ignored. On UWP the trace picker runs and the view refreshes; on
            // other platforms FilesPage opens on its first tab. IsBusy is cleared at the end
            // unless the guard returned early.
            await Application.Current.MainPage.Navigation.PopPopupAsync();

            if (Device.RuntimePlatform == Device.UWP)
            {
                if (Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick) return;
                Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = true;
                await new TracesListPage().LoadTrace();
                UpdateView();
                Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = false;
            }
            else
            {
                await NavigateToFiles(0);
            }

            IsBusy = false;
        }

        private async Task FileOpenTRWClickedUWP()
        {
            if (Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick) return;
            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = true;
            // Closes every popup, then asks before replacing a project that has traces; with no
            // project or no traces it goes straight to the picker.
            await Application.Current.MainPage.Navigation.PopAllPopupAsync();

            if (ProjectManager.Current != null && ProjectManager.Current.Project != null)
            {
                if (TraceManager.Current.Traces?.Count() > 0)
                {
                    if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                    {
                        var customAlert = new CustomAlertPage(
                            new CustomAlertData
                            {
                                Title = AppResources.Confirmation,
                                Message = AppResources.OpenNewFile,
                                IsConfirmBtnVisible = true
                            });
                        var value = await customAlert.Show();

                        if (value == "true")
                        {
                            await OpenProjectUWP();
                        }
                    }
                }
                else
                {
                    await OpenProjectUWP();
                }
            }
            else
            {
                await OpenProjectUWP();
            }

            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = false;
        }

        private async Task OpenProjectUWP()
        {
            var filePath = string.Empty;
            var pickerFileService = DependencyService.Get<IProjectFilePickerService>();
            // The picker returns the file's JSON, or null when nothing was read, in which case the
            // current project is kept.
            var existingProjectJson = await pickerFileService.Open(filePath);
            var Path = pickerFileService.GetLastPickedPath();

            if (existingProjectJson != null)
            {
                // start a new empty project and load the selected one
                NewProjectCommand.Execute(new NewProjectEventData());

                var projectFileInfo = new ProjectFileInfo
                {
                    Path = Path,
                    Json = existingProjectJson
                };

                OpenProjectCommand.Execute(projectFileInfo);
            }
        }

        private async Task FileImportClickedUWP()
        {
            // Pops the menu only when a popup is open, then runs the same import flow as the
            // device import command.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync();
            }

            ImportFromDeviceCommand.Execute();
        }

        private async Task ExportPDFClickedUWP()
        {
            if (Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick) return;
            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = true;
            await Application.Current.MainPage.Navigation.PopPopupAsync();

            // With traces loaded this sets ExportPdf for the bound view; with none it logs the
            // failure and shows an error popup.
            if (TraceManager.Current.Traces?.Count > 0)
            {
                ExportPdf = true;
            }
            else
            {
                var model = new LogDataModel
                {
                    LogTitle = "Save PDF File",
                    LogDate = System.DateTime.Now
                };
                var logs = new List<Logs>
                    {
                        new Logs { Key = "Status:", Value = "Unsuccessful", StatusId = 401 },
                        new Logs { Key = "Error:", Value = "Empty File cannot be printed.", StatusId = 401 }
                    };
                model.Logs = logs;
                LogUtil.AddLog(model);

                if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                {
                    var data = new CustomAlertData
                    {
                        Title = AppResources.PDFPrintError,
                        Message = AppResources.EmptyFileCanNotBePrinted,
                        CancelText = AppResources.OK,
                        IsMessageBox = true
                    };

                    await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertPage(data));
                }
            }

            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = false;
        }

        private async Task FileSaveClicked()
        {
            await Application.Current.MainPage.Navigation.PopPopupAsync();

            // Confirms the save and then saves to the project's current file path, while an empty
            // workspace is logged and refused. Mobile platforms use CustomAlertPageMobile and UWP
            // uses CustomAlertPage; in both, a "true" answer leads to SaveProject.
            if (TraceManager.Current.Traces?.Count > 0)
            {
                var existingFileName = Preferences.Get("LastFileName", string.Empty);
                var saveMessage = AppResources.SaveFile;
                if (!string.IsNullOrWhiteSpace(existingFileName))
                {
                    // The text from the last dot onward is taken as the extension. A name with no
                    // dot has no extension and gets the plain save message.
                    int extensionIndex = existingFileName.LastIndexOf(".");
                    // For "site.backup.trw" the last dot gives ".trw", so the changed-file message
                    // is used, while "site.tdr" keeps the plain message. The comparison is exact,
                    // so ".TRW" does not match.
                    if (extensionIndex >= 0 && existingFileName.Substring(extensionIndex) == ".trw")
                        saveMessage = AppResources.SaveChangedFile;
                }

                if (Device.RuntimePlatform != Device.UWP)
                {
                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                    {
                        var value = await new CustomAlertPageMobile(
                                                new CustomAlertData
                                                {
                                                    Title = AppResources.Confirmation,
                                                    Message = saveMessage,
                                                    ConfirmText = AppResources.Yes,
                                                    CancelText = AppResources.Cancel,
                                                    NewEntryText = null,
                                                    IsDisplayAlert = true
                                                },
                                                editor: true).Show();

                        if (value.Equals("true"))
                        {
                            await SaveProject(ProjectManager.Current.Project.ProjectFilePath);
                        }
                    }
                }
                else
                {
                    if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                    {
                        var value = await new CustomAlertPage(
                            new CustomAlertData
                            {
                                Title = AppResources.Confirmation,
                                Message = saveMessage,
                                IsConfirmBtnVisible = true,
                                CancelText = AppResources.Cancel
                            }).Show();
                        if (value == "true")
                        {
                            await SaveProject(ProjectManager.Current.Project.ProjectFilePath);
                        }
                    }    
                }
            }
            else
            {
                var model = new LogDataModel
                {
                    LogTitle = "Save TRW File",
                    LogDate = System.DateTime.Now
                };
                var logs = new List<Logs>
                    {
                        new Logs { Key = "Status:", Value = "Unsuccessful", StatusId = 401 },
                        new Logs { Key = "Error:", Value = "Empty File cannot be saved.", StatusId = 401 }
                    };
                model.Logs = logs;
                LogUtil.AddLog(model);

                if (Device.RuntimePlatform != Device.UWP)
                {
                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                    {
                        await new CustomAlertPageMobile(
                                                new CustomAlertData
                                                {
                                                    Title = AppResources.FileSaveError,
                                                    Message = AppResources.EmptyFileCannotBeSaved,
                                                    ConfirmText = null,
                                                    CancelText = AppResources.OK,
                                                    NewEntryText = null,
                                                    IsDisplayAlert = true
                                                },
                                                editor: false).Show();
                    }                    
                }
                else
                {
                    if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                    {
                        var data = new CustomAlertData
                        {
                            Title = AppResources.FileSaveError,
                            Message = AppResources.EmptyFileCannotBeSaved,
                            CancelText = AppResources.OK,
                            IsMessageBox = true
                        };

                        await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertPage(data));
                    }
                }
            }
            Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = false;
        }

        private async Task SaveProject(string filePath)
        {
            // The DisableClick guard is checked only on UWP.
            if (Device.RuntimePlatform == Device.UWP)
            {
                if (Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick) return;
                Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = true;
            }

            var logModel = new LogDataModel();
            logModel.LogTitle = "Save TRW File";
            logModel.LogDate = System.DateTime.Now;
            var logs = new List<Logs>();

            // There are two paths by device idiom. Non-desktop devices need storage-write
            // permission, then ask for a file name with a .trw extension and save the project JSON
            // to documents through the picker service. Desktop saves through the picker service's
            // Save with the current path. On both paths a null returned path means nothing was
            // written, and failures and cancellations are logged.
            if (DeviceInfo.Idiom != DeviceIdiom.Desktop)
            {
                var permission = await Permissions.RequestAsync<Permissions.StorageWrite>();
                if (permission == PermissionStatus.Granted)
                {
                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                    {
                        var value = await new CustomAlertPageMobile(
                                    new CustomAlertData
                                    {
                                        Title = AppResources.SaveAsTrw,
                                        Message = AppResources.SaveTRWFileMessage,
                                        ConfirmText = AppResources.OK,
                                        CancelText = AppResources.Cancel,
                                        NewEntryText = null,
                                        FileExtension = ".trw",
                                        IsDisplayAlert = false
                                    },
                                    editor: true).Show();

                        // The popup answers "false" on cancel; any other answer is taken as the
                        // file name and passed to SaveToDocument.
                        if (value.Equals("false"))
                        {
                            logs.Add(new Logs { Key = "Status:", Value = "Unsuccessful", StatusId = 401 });
                            logs.Add(new Logs { Key = "Error:", Value = "Canceled by user.", StatusId = 401 });
                            logModel.Logs = logs;
                            LogUtil.AddLog(logModel);
                            return;
                        }

                        var json = ProjectUtil.GetProjectJson(ProjectManager.Current.Project);
                        var path = await DependencyService.Get<IProjectFilePickerService>().SaveToDocument(value, json);

                        if (path == null)
                        {
                            logs.Add(new Logs { Key = "Status:", Value = "Unsuccessful", StatusId = 401 });
                            logs.Add(new Logs { Key = "Error:", Value = $"Path is null.", StatusId = 401 });
                            logModel.Logs = logs;
                            LogUtil.AddLog(logModel);
                            await new CustomAlertPageMobile(
                                        new CustomAlertData
                                        {
                                            Title = AppResources.FileSaveError,
                                            Message = AppResources.FileWasNotSaved,
                                            ConfirmText = null,
                                            CancelText = AppResources.Cancel,
                                            NewEntryText = null,
                                            IsDisplayAlert = true
                                        },
                                        editor: false).Show();
                        }
                        else
                        {
                            // The returned path becomes the project's path, so LongTitle shows it
                            // after UpdateProperties.
                            ProjectManager.Current.Project.ProjectFilePath = path;
                            UpdateProperties();
                        }
                    }
                }
                else
                {
                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                    {
                        await new CustomAlertPageMobile(
                                new CustomAlertData
                                {
                                    Title = AppResources.StoragePermission,
                                    Message = AppResources.StoragePermissionSaveMessage,
                                    ConfirmText = null,
                                    CancelText = AppResources.OK,
                                    NewEntryText = null,
                                    IsDisplayAlert = true
                                },
                                editor: false).Show();

                        logs.Add(new Logs { Key = "Error:", Value = "Storage Permission is needed.", StatusId = 401 });
                        logModel.Logs = logs;
                        LogUtil.AddLog(logModel);
                    }
                }
            }
            else
            {
                var json = ProjectUtil.GetProjectJson(ProjectManager.Current.Project);
                var path = await DependencyService.Get<IProjectFilePickerService>().Save(filePath, json);

                if (path == null)
                {
                    logs.Add(new Logs { Key = "Status:", Value = "Unsuccessful", StatusId = 401 });
                    logs.Add(new Logs { Key = "Error:", Value = $"Path is null.", StatusId = 401 });
                    logModel.Logs = logs;
                    LogUtil.AddLog(logModel);
                    if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
                    {
                        var data = new CustomAlertData
                        {
                            Title = AppResources.FileSaveError,
                            Message = AppResources.FileWasNotSaved,
                            CancelText = AppResources.OK,
                            IsMessageBox = true
                        };

                        await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertPage(data));
                    }

                    Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = false;
                }
                else
                {
                    ProjectManager.Current.Project.ProjectFilePath = path;
                    Fenberio.TraceViewer.Utilities.PopUpUtil.DisableClick = false;
                }

                // Runs whether or not the save produced a path.
                UpdateProperties();
            }            
        }

        private async Task FileOpenTRWClickedMobile()
        {
            await Application.Current.MainPage.Navigation.PopPopupAsync();
            // Opens FilesPage on tab index 1, where FileOpenTDRClicked uses index 0 for trace
            // files.
            await NavigateToFiles(1);
        }

        private async Task FileNewClickedMobile()
        {
            await Application.Current.MainPage.Navigation.PopPopupAsync();

            // When traces exist, the "Vp" preference is cleared before the user answers. Each path
            // that creates a project also clears DisplayVp and resets the unit to Decimal.
            // GraphVisibility is forced false, but UpdateView then recomputes it from the trace
            // count, so a cancelled request leaves the graph shown.
            if (ProjectManager.Current.Project != null)
            {
                if (TraceManager.Current.Traces?.Count() > 0)
                {
                    Preferences.Set("Vp", string.Empty);
                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                    {
                        var value = await new CustomAlertPageMobile(
                                    new CustomAlertData
                                    {
                                        Title = AppResources.NewFile,
                                        Message = AppResources.CreateNewFile,
                                        ConfirmText = AppResources.Yes,
                                        CancelText = AppResources.Cancel,
                                        NewEntryText = null,
                                        IsDisplayAlert = true
                                    },
                                    editor: true).Show();

                        if (value.Equals("true"))
                        {
                            TraceManager.DisplayVp = string.Empty;
                            TraceManager.VpUnit = "Decimal";
                            ProjectManager.NewProject();
                        }
                    }
                }
                else
                {
                    TraceManager.DisplayVp = string.Empty;
                    TraceManager.VpUnit = "Decimal";
                    ProjectManager.NewProject();
                }
            }
            else
            {
                TraceManager.DisplayVp = string.Empty;
                TraceManager.VpUnit = "Decimal";
                ProjectManager.NewProject();
            }

            GraphVisibility = false;
            UpdateView();
            UpdateProperties();
        }

        private async Task ExportPDFClickedMobile()
        {
            var logModel = new LogDataModel();
            logModel.LogTitle = "Save PDF File";
            logModel.LogDate = System.DateTime.Now;
            var logs = new List<Logs>();

            await Application.Current.MainPage.Navigation.PopPopupAsync();

            // With traces loaded, storage-write permission is requested and only a grant sets
            // ExportPdf. Otherwise the failure is shown, and each refusal is logged only when the
            // alert popup can open.
            if (TraceManager.Current.Traces?.Count > 0)
            {
                var permission = await Permissions.RequestAsync<Permissions.StorageWrite>();
                if (permission == PermissionStatus.Granted)
                {
                    ExportPdf = true;
                }
                else
                {
                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                    {
                        logs.Add(new Logs { Key = "Status:", Value = "Cannot save to File Manager", StatusId = 401 });
                        logs.Add(new Logs { Key = "Error:", Value = "Storage permission is needed.", StatusId = 401 });
                        logModel.Logs = logs;
                        LogUtil.AddLog(logModel);

                        await new CustomAlertPageMobile(
                            new CustomAlertData
                            {
                                Title = AppResources.StoragePermission,
                                Message = AppResources.StoragePermissionSaveMessage,
                                ConfirmText = null,
                                CancelText = AppResources.OK,
                                NewEntryText = null,
                                IsDisplayAlert = true
                            },
                            editor: false).Show();
                    }
                }
            }
            else
            {
                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                {
                    logs.Add(new Logs { Key = "Status:", Value = "Unsuccessful", StatusId = 401 });
                    logs.Add(new Logs { Key = "Error:", Value = AppResources.EmptyFileCanNotBePrinted, StatusId = 401 });
                    logModel.Logs = logs;
                    LogUtil.AddLog(logModel);
                    await new CustomAlertPageMobile(
                        new CustomAlertData
                        {
                            Title = AppResources.PDFPrintError,
                            Message = AppResources.EmptyFileCanNotBePrinted,
                            ConfirmText = null,
                            CancelText = AppResources.OK,
                            NewEntryText = null,
                            IsDisplayAlert = true
                        },
                        false).Show();
                }
            }

        }

        private async Task ShareClickedMobile()
        {
            // Shows a progress popup while internet access is checked; without access the user can
            // jump to the Wi-Fi settings. With access, a project without a file path asks for a
            // name, where a "false" answer or a blank name stops here, and a saved project uses
            // its own name. The project JSON is then written to a .trw file in the app cache and
            // handed to the platform share sheet.
            await Application.Current.MainPage.Navigation.PopPopupAsync();
            
            // show progress bar for wifi checking
            if (PageUtil.CanPopupPageOpen("ProgressBarPage"))
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new ProgressBarPage(AppResources.Loading));    
            }

            // check for wifi connection
            var networkAvailable = await NetworkUtil.IsInternetAvailable();
            if (!networkAvailable)
            {
                var alertData = new CustomAlertData
                {
                    Title = AppResources.NoWifi,
                    Message = AppResources.ChangeWifi,
                    ConfirmText = AppResources.Yes,
                    CancelText = AppResources.No,
                    NewEntryText = null,
                    IsDisplayAlert = true
                };

                var customAlert = new CustomAlertPageMobile(alertData, editor: true);
                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await Application.Current.MainPage.Navigation.PopPopupAsync();
                    }

                    var value = await customAlert.Show();
                    if (value.Equals("true"))
                    {
                        await DependencyService.Get<INetworkService>().OpenWifiSetting();
                    }
                }
            }
            else
            {
                var projectName = string.Empty;

                // get the file name to share as
                if (ProjectManager.Current.Project.ProjectFilePath == null)
                {
                    // get the file name to share as
                    var data = new CustomAlertData
                    {
                        Title = "Share current workspace",
                        PlaceHolder = "Enter file name you want the file to be shared as.",
                        ConfirmText = "Share",
                        CancelText = AppResources.Cancel,
                        NewEntryText = projectName,
                        FileExtension = ".trw"
                    };

                    var customAlert = new CustomAlertPageMobile(data, editor: true);
                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                    {
                        if (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                        }

                        projectName = await customAlert.Show();
                    }
                }
                else
                {
                    projectName = ProjectManager.Current.Project.ProjectName;
                }

                // if file opened then we dont get file name from user but use existing file name to share file as
                if (string.IsNullOrWhiteSpace(projectName) || projectName == "false") return;

                if (PageUtil.CanPopupPageOpen("ProgressBarPage"))
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new ProgressBarPage(AppResources.Loading));
                }

                // delete the cache file
                FileUtil.DeleteCacheFile();

                // store the file in cache to share
                var tempFilePath = Path.Combine(FileSystem.CacheDirectory, projectName + ".trw");
                // The file is the chosen name plus .trw in FileSystem.CacheDirectory, so "survey"
                // becomes survey.trw; DeleteCacheFile has run just before.
                var json = ProjectUtil.GetProjectJson(ProjectManager.Current.Project);
                File.WriteAllText(tempFilePath, json);

                // Removes the top popup, if any, before the share sheet opens.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }

                // share the file after wifi check is done
                await Share.RequestAsync(new ShareFileRequest
                {
                    Title = "Share TRW files",
                    File = new ShareFile(tempFilePath)
                });
            }            
        }

        /// <summary>
        /// Runs every 3000 ms from the timer started in OnNavigatedTo, on the main thread. It blocks
        /// on IsConnected and logs only when the state changes or a check is requested.
        /// </summary>
        private void PollTimerElapsed(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            var connected = NetworkUtil.IsConnected().Result;

            var model = new LogDataModel();
            model.LogTitle = "Wi-Fi Connection";
            model.LogDate = System.DateTime.Now;
            var logs = new List<Logs>();

            // The password is replaced by asterisks of the same length, so "abcd" is logged as
            // "****" and the stored text does not enter the log.
            var maskedPassword = new string('*', NetworkUtil.GetNetworkInfo().Password.Count());
            logs.Add(new Logs { Key = "SSID:", Value = WifiSSID, StatusId = 500 });
            logs.Add(new Logs { Key = "Password:", Value = maskedPassword, StatusId = 500 });
            // Work happens only when the polled state differs from WifiConnected. On a change to
            // connected, the SFTP check decides: 401 also clears the stored password, 200 and 403
            // count as connected, and any other result counts as not connected.
            if (WifiConnected != connected)
            {
                if (connected)
                {
                    var check = NetworkUtil.CheckSftpConnection(WifiSSID, "sftp", Preferences.Get("Password", string.Empty));
                    if (check == 401)
                    {
                        Preferences.Set("Password", string.Empty);
                        // With the password now empty, the WifiConnected setter stores false
                        // whatever is assigned.
                        WifiConnected = false;
                    }
                    else if (check == 200)
                    {
                        WifiConnected = true;
                    }
                    else if (check == 403)
                    {
                        WifiConnected = true;
                    }
                    else
                    {
                        WifiConnected = false;
                    }
                }
                else
                {
                    WifiConnected = false;
                }

                RaisePropertyChanged("WifiSSID");

                var data = new WifiChangeRequestEventData
                {
                    IsConnected = WifiConnected
                };

                // The final state is persisted and broadcast as WifiChangeRequestEvent, then
                // logged, and the pending check flag is cleared.
                Preferences.Set("IsConnected", WifiConnected);
                _EventAggregator.GetEvent<WifiChangeRequestEvent>().Publish(data);


                if (WifiConnected)
                {
                    logs.Add(new Logs { Key = "Wi-Fi Connection:", Value = "Connected", StatusId = 200 });
                }
                else
                {
                    logs.Add(new Logs { Key = "Wi-Fi Connection:", Value = "Not connected", StatusId = 401 });
                }

                model.Logs = logs;
                LogUtil.AddLog(model);
                NetworkUtil.CheckWifiConnection = false;
            }
            else if(NetworkUtil.CheckWifiConnection)
            {
                if (WifiConnected)
                {
                    logs.Add(new Logs { Key = "Wi-Fi Connection:", Value = "Connected", StatusId = 200 });
                }
                else
                {
                    logs.Add(new Logs { Key = "Wi-Fi Connection:", Value = "Not connected", StatusId = 401 });
                }

                model.Logs = logs;
                LogUtil.AddLog(model);
                NetworkUtil.CheckWifiConnection = false;
            }
        }

        /// <summary>
        /// Show an alert.
        /// </summary>
        /// <param name="newVp">The new Vp value being loaded from the file.</param>
        /// <param name="existingVp">The existing Vp value.</param>
        private async Task VpsDontMatch(double? newVp, double? existingVp)
        {
            if (PageUtil.CanPopupPageOpen("CustomAlertPage"))
            {
                // Both Vp values go through FormatVp, so the message shows them in the same format
                // as the Vp field.
                var data = new CustomAlertData
                {
                    Title = AppResources.UnableToLoadTrace,
                    Message = AppResources.VpOfTrace + " (" + TraceUtil.FormatVp(newVp) + ") " + AppResources.DoesNotMatchVpOfProject + " (" + TraceUtil.FormatVp(existingVp) + ").",
                    CancelText = AppResources.OK,
                    IsMessageBox = true
                };

                await Application.Current.MainPage.Navigation.PushPopupAsync(new CustomAlertPage(data));
            }
        }

        private async Task<ObservableCollection<RemoteTraceInfo>> RemoteData()
        {
            // Checks the SFTP connection and fetches the remote list. A non-empty list or a 200
            // check opens RemoteFilesPage with the list and drops the progress popup. Otherwise
            // every popup is closed and a message is shown: the invalid-password text when the
            // "PasswordInvalid" preference is set, which is then removed so it shows once, or a
            // general connection error. The method returns null.
            var checkConnection = NetworkUtil.CheckSftpConnection(NetworkUtil.GetNetworkInfo().SSID, "sftp", Preferences.Get("Password", string.Empty));

            var collection = NetworkUtil.GetRemoteData();
            if (collection.Any() || checkConnection == 200)
            {
                if (PageUtil.CanPopupPageOpen("RemoteFilesPage"))
                {

                    var parameters = new NavigationParameters();
                    parameters.Add("RemoteData", collection);

                    await _NavigationService.NavigateAsync("RemoteFilesPage", parameters);
                }
                // The progress popup is found by its type name in the popup stack and is removed
                // only when PageUtil reports that ProgressBarPage cannot open.
                var progressBarPopup = PopupNavigation.Instance.PopupStack
                    .FirstOrDefault(w => w.ToString().Contains("ProgressBarPage"));

                if (progressBarPopup != null)
                {
                    if (!PageUtil.CanPopupPageOpen("ProgressBarPage"))
                    {
                        await PopupNavigation.Instance.RemovePageAsync(progressBarPopup);
                    }
                }
            }
            else
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }

                var passwordCheck = Preferences.Get("PasswordInvalid", string.Empty);

                if (!string.IsNullOrEmpty(passwordCheck))
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new ImportMessagePage(AppResources.InvalidPassword + " " + WifiSSID, false, null, AppResources.Close, false, null, true));
                    Preferences.Remove("PasswordInvalid");
                }
                else
                {
                    if (PageUtil.CanPopupPageOpen("ImportMessagePage"))
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new ImportMessagePage(AppResources.UnableToConnectWithDevice, false, null, AppResources.Close, false, null, false));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Create Popup to Confirm Closing
        /// </summary>
        public async Task MainPageClose()
        {
            if (PageUtil.CanPopupPageOpen("ExitAlertPage"))
            {
                // Focus is released before the popup opens. The alternative confirmation text is
                // used only when a project with traces is open, and every variant exits through
                // IExitApplication on confirm.
                _EventAggregator.GetEvent<ControlFocusEvent>().Publish(new ControlFocusEventData { FocusStatus = false });

                if (ProjectManager.Current.Project != null)
                {
                    if (TraceManager.Current.Traces?.Count() > 0)
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new ExitAlertPage(
                        AppResources.CloseConfirmationAlternative,
                        new Command(() => { DependencyService.Get<IExitApplication>().ExitApplication(); }),
                        true,
                        "Confirmation",
                        "Cancel",
                        "Confirm"));
    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new ExitAlertPage(
                        AppResources.CloseConfirmation,
                        new Command(() => { DependencyService.Get<IExitApplication>().ExitApplication(); }),
                        true,
                        "Confirmation",
                        "Cancel",
                        "Confirm"));
                    }
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new ExitAlertPage(
                        AppResources.CloseConfirmation,
                        new Command(() => { DependencyService.Get<IExitApplication>().ExitApplication(); }),
                        true,
                        "Confirmation",
                        "Cancel",
                        "Confirm"));
                }
            }
        }

        private void UpdateProperties()
        {
            // Raising "Vp" and "ProjectNotes" makes their getters run again, and those getters
            // write to the preference store, so this also refreshes those stored values.
            RaisePropertyChanged("Title");
            RaisePropertyChanged("LongTitle");
            RaisePropertyChanged("Vp");
            RaisePropertyChanged("ProjectNotes");
            RaisePropertyChanged("HeaderNotes");
            RaisePropertyChanged("FooterNotes");
        }

        /// <summary>
        /// Updates all views.
        /// </summary>
        public void UpdateView()
        {
            // GraphVisibility drives EmptyFileStatus, which every colour choice below reads.
            GraphVisibility = TraceManager.Current.Traces?.Count() > 0;
            RaisePropertyChanged("ShowGridlines");

            EventTabFrameColor = EmptyFileStatus ? (Color)Application.Current.Resources["DisabledTextColor"] : 
                (Color)Application.Current.Resources["PrimaryTextColor"];
            TabFrameBackgroundColor = EmptyFileStatus ? (Color)Application.Current.Resources["DisabledColor"] : 
                (Color)Application.Current.Resources["PrimaryWhite"];
            ChartTabFrameColor = EmptyFileStatus ? (Color)Application.Current.Resources["DisabledTextColor"] : 
                (Color)Application.Current.Resources["PrimaryColor"];

            // With traces, the chart and events tabs swap colours by IsTraceBodyVisible. When the
            // trace body is shown, the chart tab gets the primary colour and select-all is hidden;
            // when it is hidden, the events tab takes the primary colour and select-all appears.
            // Without traces, select-all stays hidden.
            if (!EmptyFileStatus)
            {
                if (IsTraceBodyVisible)
                {
                    ChartTabFrameColor = (Color)Application.Current.Resources["PrimaryColor"];
                    EventTabFrameColor = (Color)Application.Current.Resources["PrimaryTextColor"];

                    IsSelectAllVisible = false;
                }
                else
                {                    
                    IsSelectAllVisible = true;
                    ChartTabFrameColor = (Color)Application.Current.Resources["PrimaryTextColor"];
                    EventTabFrameColor = (Color)Application.Current.Resources["PrimaryColor"];
                }
            }
            else
            {
                IsSelectAllVisible = false;
            }
            
            // These names are raised explicitly because the setters above skip notification when a
            // value is unchanged.
            RaisePropertyChanged("EventTabFrameColor");
            RaisePropertyChanged("TabFrameBackgroundColor");
            RaisePropertyChanged("ChartTabFrameColor");
            RaisePropertyChanged("IsTraceBodyVisible");
            RaisePropertyChanged("IsSelectAllVisible");
        }

        private async Task NavigateToFiles(int id)
        {
            if (PageUtil.CanPopupPageOpen("FilesPage"))
            {
                // Passes the choice to FilesPage through preferences: the tab index to show, tab
                // changes turned off and GlobalFiles off.
                Preferences.Set("AllowTabChange", false);
                Preferences.Set("SelectedTabIndex", id);
                Preferences.Set("GlobalFiles", false);
                await _NavigationService.NavigateAsync("FilesPage");
            }
        }

        /// <summary>
        /// OnNavigatedFrom is called when navigating from a page.
        /// </summary>
        /// <param name="parameters">The navigation parameters.</param>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// OnNavigatedTo is called after page navigation is complete.
        /// </summary>
        /// <param name="parameters">The navigation parameters.</param>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Loads the unit list and current unit from the shared state and copies the project's
            // three notes into preferences; this needs a loaded project.
            VpUnitsList = VPUnits.VpUnits;
            VpUnit = TraceManager.VpUnit;
            Preferences.Set("ProjectNotes", ProjectManager.Current.Project.ProjectNotes);
            Preferences.Set("HeaderNotes", ProjectManager.Current.Project.HeaderNotes);
            Preferences.Set("FooterNotes", ProjectManager.Current.Project.FooterNotes);
            // One polling timer for the page's life, started on the first visit; its ticks run on
            // the main thread, which owns the bound page.
            if (_PollTimer == null)
            {
                System.Timers.Timer timer = _PollTimer = new System.Timers.Timer();
                timer.Elapsed += (s, e) => MainThread.BeginInvokeOnMainThread(() => PollTimerElapsed(s, e));
                timer.Interval = 3000;
                timer.Start();
            }

            // A file the app was opened with (the "Info" parameter) is loaded once by its
            // extension, and then _Info is cleared so it is not loaded again.
            if (parameters.TryGetValue("Info", out ProjectFileInfo info)) _Info = info;
            if (!string.IsNullOrEmpty(_Info?.Json))
            {
                var extension = Path.GetExtension(_Info.Path);
                // The extension match is exact, so ".tdr" loads as a trace, the project extension
                // opens as a project, and anything else, ".TDR" included, gets the
                // unsupported-format alert.
                if (extension == ".tdr")
                {
                    // The trace's file name is stored as "LastFileName", which FileSaveClicked
                    // later reads to choose its confirmation message.
                    Preferences.Set("LastFileName", Path.GetFileName(_Info.Path));
                    LoadTraceCommand.Execute(new TraceFileInfo { TraceJson = _Info.Json });
                }
                else if (extension == ProjectManager.ProjectFileExtension)
                {
                    var path = string.Empty;
                    if (_Info.Json != null)
                        OpenProjectCommand.Execute(new ProjectFileInfo { Path = path, Json = _Info.Json });
                }
                else
                {
                    if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                    {
                        await new CustomAlertPageMobile(
                        new CustomAlertData
                        {
                            Title = AppResources.LoadError,
                            Message = AppResources.UnsupportedFileFormat,
                            ConfirmText = null,
                            CancelText = AppResources.Cancel,
                            NewEntryText = null,
                            IsDisplayAlert = true
                        },
                        false).Show();
                    }
                }

                _Info = null;
            }
            // Runs on every navigation to the page, so returning from a settings or file page
            // refreshes the graph visibility and tab colours.
            UpdateView();
        }
        #endregion
    }
}

/*
 * Holds editable copies of the trace display settings (units, gridlines, X label count, tips) for
 * the settings popup and sends them out together as a SystemSettingEvent through
 * PublishSystemSetting. On Android and iOS each unit change and each X label focus loss publishes
 * at once, while other platforms publish only when SaveSystemSetting closes the popup. X label
 * edits go through XLabelTextChanging, which keeps only digits and colours the field, and then
 * XLabelUnfocus, which clamps the value. Wi-Fi state arrives through two subscribed events that
 * update IsConnected, whose setter refreshes the status text and colours. OpenWiFiSetting opens
 * the Wi-Fi page directly on UWP and macOS; on other platforms it first needs location permission
 * and location services, and it logs and alerts when either is missing.
 */
using Common.DependencyServiceInterfaces;
using Common.Localizations;
using Fenberio.TraceViewer.DbModels;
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
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TRM.Events;
using TRM.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TRM.ViewModels
{
    /// <summary>
    /// Backs the system settings popup: holds unit, gridline, label-count and tip choices until
    /// they are published as a SystemSettingEvent, and tracks instrument Wi-Fi state.
    /// </summary>
    public class SystemSettingPageViewModel : BindableBase
    {
        /// <summary>
        /// Used in the constructor to subscribe to the Wi-Fi events and later to publish settings,
        /// menu selection and main page visibility events.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;
        /// <summary>
        /// Each command is created in the constructor and only forwards to a method of this class.
        /// </summary>
        public ICommand OpenWiFiSettingCommand { get; set; }
        public ICommand OpenWalkthroughCommand { get; set; }
        public ICommand OpenLogsCommand { get; set; }
        public ICommand CloseSystemSettingCommand { get; set; }
        public ICommand SaveSystemSettingCommand { get; set; }
        public ICommand RadioButtonCommand { get; set; }
        public ICommand ShowAllTipsCommand { get; set; }
        public ICommand GridlineToggleCommand { get; set; }

        #region Bindings


        /// <summary>
        /// Every setting starts from the current TraceManager or CalloutViewModel value, read once
        /// when this view model is built.
        /// </summary>
        private bool _ShowGridlines = Fenberio.TraceViewer.Models.TraceManager.ShowGridlines;
        /// <summary>
        /// The setter raises a change even when the value is the same; ToggleGridline is the
        /// command path that flips it.
        /// </summary>
        public bool ShowGridlines
        {
            get { return _ShowGridlines; }
            set
            {
                _ShowGridlines = value;
                RaisePropertyChanged("ShowGridlines");
            }
        }

        /// <summary>
        /// Assigned last in the constructor and used for the Wi-Fi, walkthrough and log page
        /// navigations.
        /// </summary>
        private readonly INavigationService _NavigationService;
        /// <summary>
        /// Kept as text because the entry can hold partial or empty input; XLabelTextChanging and
        /// XLabelUnfocus parse it with double.TryParse, and it is published as text.
        /// </summary>
        private string _XLabelCount = Fenberio.TraceViewer.Models.TraceManager.XLabelCount.ToString();
        public string XLabelCount
        {
            get { return _XLabelCount; }
            set
            {
                _XLabelCount = value;
                RaisePropertyChanged("XLabelCount");
            }
        }

        /// <summary>
        /// Each unit flag compares the single TraceManager.Units value with one enum member, so at
        /// most one of the three starts true.
        /// </summary>
        private bool _IsUnitsNanoseconds = Fenberio.TraceViewer.Models.TraceManager.Units == Fenberio.TraceViewer.Utilities.TraceUtil.Viewport.ViewportUnits.Nanoseconds;
        public bool IsUnitsNanoseconds
        {
            get { return _IsUnitsNanoseconds; }
            set
            {
                _IsUnitsNanoseconds = value;
                RaisePropertyChanged("IsUnitsNanoseconds");
            }
        }

        private bool _IsUnitsMetres = Fenberio.TraceViewer.Models.TraceManager.Units == Fenberio.TraceViewer.Utilities.TraceUtil.Viewport.ViewportUnits.Metres;
        public bool IsUnitsMetres
        {
            get { return _IsUnitsMetres; }
            set
            {
                _IsUnitsMetres = value;
                RaisePropertyChanged("IsUnitsMetres");
            }
        }

        private bool _IsUnitsFeet = Fenberio.TraceViewer.Models.TraceManager.Units == Fenberio.TraceViewer.Utilities.TraceUtil.Viewport.ViewportUnits.Feet;
        public bool IsUnitsFeet
        {
            get { return _IsUnitsFeet; }
            set
            {
                _IsUnitsFeet = value;
                RaisePropertyChanged("IsUnitsFeet");
            }
        }

        /// <summary>
        /// Flipped by ShowAllTipsChange and sent out only through PublishSystemSetting; the
        /// CalloutViewModel value is not written here.
        /// </summary>
        private bool _AllTipsEnabled = CalloutViewModel.AllTipsEnabled;
        public bool AllTipsEnabled
        {
            get { return _AllTipsEnabled; }
            set
            {
                _AllTipsEnabled = value;
                RaisePropertyChanged("AllTipsEnabled");
            }
        }

        /// <summary>
        /// Has no backing field, so bindings refresh only when WiFiSiid change is raised, which
        /// ResetWifiRequest and WifiChangeStatus do by raising "WiFiSsid".
        /// </summary>
        public string WiFiSsid
        {
            get
            {
                // Network info is read twice per access, so the value returned can come from a
                // second read.
                if (string.IsNullOrWhiteSpace(NetworkUtil.GetNetworkInfo().SSID))
                {
                    return AppResources.NotConnected;
                }
                else
                {
                    return NetworkUtil.GetNetworkInfo().SSID;
                }
            }
        }

        /// <summary>
        /// The field initializer does not go through the setter, so the saved-password check there
        /// does not apply to this starting value.
        /// </summary>
        private bool _IsConnected = Preferences.Get("IsConnected", false);
        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                // Without a saved password the page never shows as connected, whatever value is
                // assigned.
                if (string.IsNullOrWhiteSpace(Preferences.Get("Password", string.Empty)))
                {
                    _IsConnected = false;
                }
                else
                {
                    _IsConnected = value;
                }
                // The status text and colours derive from IsConnected and have no setters of their
                // own, so all of them are raised here.
                RaisePropertyChanged("IsConnected");
                RaisePropertyChanged("IsNotConnected");
                RaisePropertyChanged("ConnectedText");
                RaisePropertyChanged("ConnectedTextColor");
                RaisePropertyChanged("ConnectedTextBackgroundColor");
            }
        }

        /// <summary>
        /// Recomputed on each read; the IsConnected setter raises its change.
        /// </summary>
        public bool IsNotConnected => !IsConnected;

        /// <summary>
        /// When connected this shows WiFiSsid, which can itself return the not-connected text if
        /// the SSID is blank at that moment.
        /// </summary>
        public string ConnectedText
        {
            get
            {
                if (IsConnected)
                {
                    return WiFiSsid;
                }
                else
                {
                    return AppResources.NotConnected;
                }
            }
        }

        /// <summary>
        /// Looked up by key in the application resources on each read and cast to Color.
        /// </summary>
        public Color ConnectedTextColor
        {
            get
            {
                if (!IsConnected)
                {
                    return (Color)Application.Current.Resources["RedBrown"];
                }
                else
                {
                    return (Color)Application.Current.Resources["WifiConnectionTextColor"];
                }
            }
        }

        /// <summary>
        /// Not connected gets a tinted background, connected a transparent one.
        /// </summary>
        public Color ConnectedTextBackgroundColor
        {
            get
            {
                if (!IsConnected)
                {
                    return (Color)Application.Current.Resources["LightPink"];
                }
                else
                {
                    return Color.Transparent;
                }
            }
        }

        /// <summary>
        /// Set only by XLabelTextChanging; until it first runs the field holds the default Color.
        /// </summary>
        private Color _LabelCountBackgroundColor;
        public Color LabelCountBackgroundColor
        {
            get { return _LabelCountBackgroundColor; }
            set
            {
                _LabelCountBackgroundColor = value;
                RaisePropertyChanged("LabelCountBackgroundColor");
            }
        }

        /// <summary>
        /// Read by XLabelUnfocus, which on phones puts this value back when the current text does
        /// not parse.
        /// </summary>
        private string _LastFocusedCountValue;
        public string LastFocusedCountValue
        {
            get { return _LastFocusedCountValue; }
            set
            {
                _LastFocusedCountValue = value;
                RaisePropertyChanged("LastFocusedCountValue");
            }
        }
        #endregion

        /// <summary>
        /// Subscriptions are made before _NavigationService is assigned; the two handlers only
        /// touch connection state and do not navigate.
        /// </summary>
        public SystemSettingPageViewModel(IEventAggregator eventAggregator,
            INavigationService navigationService)
        {
            this._EventAggregator = eventAggregator;
            _EventAggregator.GetEvent<WifiChangeRequestEvent>().Subscribe(WifiChangeStatus);
            _EventAggregator.GetEvent<ResetNetworkRequestEvent>().Subscribe(ResetWifiRequest);
            // OpenWiFiSetting returns a Task, so it is wrapped in an async lambda for the
            // parameterless Command.
            OpenWiFiSettingCommand = new Command(async () => await OpenWiFiSetting());
            OpenWalkthroughCommand = new Command(OpenWalkthrough);
            OpenLogsCommand = new Command(OpenLogs);
            CloseSystemSettingCommand = new Command(CloseSystemSetting);
            SaveSystemSettingCommand = new Command(SaveSystemSetting);
            // The view supplies the unit name as the command parameter.
            RadioButtonCommand = new Command<string>(RadioButtonChange);
            ShowAllTipsCommand = new Command(ShowAllTipsChange);
            GridlineToggleCommand = new Command(ToggleGridline);
            _NavigationService = navigationService;
        }
        /// <summary>
        /// Returns without doing anything when CanPopupPageOpen rejects the Wi-Fi page.
        /// </summary>
        private async Task OpenWiFiSetting()
        {
            if (PageUtil.CanPopupPageOpen("WiFiSettingPage"))
            {
                // The second CanPopupPageOpen check repeats the outer one. Desktop platforms go
                // straight to the page; the others need location permission first.
                if ((Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "macOS") && PageUtil.CanPopupPageOpen("WiFiSettingPage"))
                {
                    await _NavigationService.NavigateAsync("WiFiSettingPage");
                }
                else
                {
                    try
                    {
                        // The log model is built up front but written only on the failure paths
                        // below; the success path adds no log.
                        LogDataModel logModel = new LogDataModel();
                        logModel.LogTitle = "Location Permission for Wi-Fi";
                        logModel.LogDate = DateTime.Now;
                        List<Logs> logs = new List<Logs>();
                        // Location permission and location services both have to be on before the
                        // Wi-Fi page opens; each failure is logged with status 401 and an alert is
                        // shown.
                        var locationPermission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                        if (locationPermission == Xamarin.Essentials.PermissionStatus.Granted)
                        {
                            // True from the platform GPS service means location services are on;
                            // the Wi-Fi page opens only then.
                            bool locationStatus = DependencyService.Get<IGpsService>().GpsStatus();
                            if (locationStatus)
                            {
                                // Stores the current state before opening the Wi-Fi page so it is
                                // there to read afterwards.
                                Preferences.Set("IsConnected", IsConnected);
                                await ShowWifiSetting();
                            }
                            else
                            {
                                logs.Add(new Logs { Key = "Error:", Value = "Location is turned off.", StatusId = 401 });
                                logModel.Logs = logs;
                                LogUtil.AddLog(logModel);
                                // Android gets a one-line allow message, other platforms a
                                // numbered list of steps to turn location services on.
                                CustomAlertData alertData = new CustomAlertData
                                {
                                    Title = AppResources.LocationPermission,
                                    Message = Device.RuntimePlatform == "Android" ? AppResources.Allow + " " + AppInfo.Name + " " + AppResources.LocationAllow : "1. " + AppResources.OpenSetting + "\n2. " + AppResources.SelectPrivacy + "\n3. " + AppResources.SelectLocationServices + "\n4. " + AppResources.TurnOnLocationServices,
                                    ConfirmText = AppResources.Allow,
                                    CancelText = AppResources.DontAllow,
                                    NewEntryText = null,
                                    IsDisplayAlert = true
                                };
                                // The confirm answer comes back as the string "true"; any other
                                // reply leaves settings closed.
                                CustomAlertPageMobile alertPage = new CustomAlertPageMobile(alertData, true, 1.2);
                                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                                {
                                    var response = await alertPage.Show();
                                    if (response.Equals("true"))
                                    {
                                        // A confirm reply hands off to the platform GPS service's
                                        // OpenSettings.
                                        DependencyService.Get<IGpsService>().OpenSettings();
                                    }
                                }
                            }
                        }
                        else if (locationPermission == Xamarin.Essentials.PermissionStatus.Disabled)
                        {
                            // Same handling as the location-off case but with OK and Cancel labels
                            // and the default alert sizing.
                            logs.Add(new Logs { Key = "Error:", Value = "Location permission is disabled.", StatusId = 401 });
                            logModel.Logs = logs;
                            LogUtil.AddLog(logModel);
                            CustomAlertData alertData = new CustomAlertData
                            {
                                Title = AppResources.LocationPermission,
                                Message = Device.RuntimePlatform == "Android" ? AppResources.Allow + " " + AppInfo.Name + " " + AppResources.LocationAllow : "1. " + AppResources.OpenSetting + "\n2. " + AppResources.SelectPrivacy + "\n3. " + AppResources.SelectLocationServices + "\n4. " + AppResources.TurnOnLocationServices,
                                ConfirmText = AppResources.OK,
                                CancelText = AppResources.Cancel,
                                NewEntryText = null,
                                IsDisplayAlert = true
                            };
                            CustomAlertPageMobile alertPage = new CustomAlertPageMobile(alertData, true);
                            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                            {
                                var response = await alertPage.Show();
                                if (response.Equals("true"))
                                {
                                    DependencyService.Get<IGpsService>().OpenSettings();
                                }
                            }
                        }
                        else
                        {
                            // Resets the shared click guard so the alert can receive taps.
                            PopUpUtil.DisableClick = false;
                            // Denied shows a denied-specific message with only an OK button; the
                            // log entry is added after the alert closes.
                            if (locationPermission == Xamarin.Essentials.PermissionStatus.Denied)
                            {
                                CustomAlertPageMobile alertPage = new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.LocationPermission, Message = AppResources.LocationPermissionDeniedMessage, ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false);
                                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                                {
                                    await alertPage.Show();
                                }
                                logs.Add(new Logs { Key = "Error:", Value = "Location permission is denied by user.", StatusId = 401 });
                            }
                            else
                            {
                                // Catches other results such as Unknown or Restricted; the status
                                // name is appended to the log text.
                                logs.Add(new Logs { Key = "Error:", Value = "Location permission is needed." + locationPermission.ToString(), StatusId = 401 });
                                CustomAlertPageMobile alertPage = new CustomAlertPageMobile(new CustomAlertData { Title = AppResources.LocationPermission, Message = AppResources.LocationPermissionMessage, ConfirmText = null, CancelText = AppResources.OK, NewEntryText = null, IsDisplayAlert = true }, false);
                                if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
                                {
                                    await alertPage.Show();
                                }
                            }
                            // Runs for both the Denied and the other-status paths, so each writes
                            // exactly one log entry.
                            logModel.Logs = logs;
                            LogUtil.AddLog(logModel);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the permission request, GPS checks, alerts or
                        // navigation ends here: two entries are logged and nothing is shown to the
                        // user.
                        LogDataModel logModel = new LogDataModel();
                        logModel.LogTitle = "Location Permission for Wi-Fi Error";
                        logModel.LogDate = DateTime.Now;
                        List<Logs> logs = new List<Logs>()
                        {
                            new Logs { Key = "Error:", Value = "Unsuccessful", StatusId=401 },
                            new Logs { Key = "Exception:", Value = ex.Message, StatusId=401 },
                        };
                        logModel.Logs = logs;
                        LogUtil.AddLog(logModel);
                    }
                }
            }
        }

        /// <summary>
        /// async void, so exceptions from the alert or navigation are not returned to the command
        /// caller.
        /// </summary>
        public async void OpenWalkthrough()
        {
            if (PageUtil.CanPopupPageOpen("CustomAlertPageMobile"))
            {   
                var action = await new CustomAlertPageMobile(new CustomAlertData { Title = "App Guide", Message = "App Guide will give you a short walkthrough on how to use the app.", ConfirmText = AppResources.Open, CancelText = AppResources.Cancel, NewEntryText = null, IsDisplayAlert = true }).Show();
                if (action.Equals("true"))
                {
                    // A confirm reply pushes the walkthrough wrapped in a NavigationPage.
                    await _NavigationService.NavigateAsync("NavigationPage/WalkthroughPageMobile");
                } 
            }
        }

        public async void OpenLogs()
        {   
            // Shared guard against double taps starting two navigations; it is released once
            // navigation completes.
            if (PopUpUtil.DisableClick)
                return;
            PopUpUtil.DisableClick = true;
            await _NavigationService.NavigateAsync("NavigationPage/LogPage");
            PopUpUtil.DisableClick = false;
        }

        private void ShowAllTipsChange()
        {
            // Goes through the property setter, so the toggle raises AllTipsEnabled for the view.
            AllTipsEnabled = !AllTipsEnabled;
        }

        private void ToggleGridline() => ShowGridlines = !ShowGridlines;

        #region Settings Command
        /// <summary>
        /// Exactly one unit flag becomes true for "Feet", "Nanoseconds" or "Metres"; any other
        /// string clears all three. A null unit throws.
        /// </summary>
        private void RadioButtonChange(string unit)
        {
            // string.Equals here is case-sensitive, so "feet" would leave all three flags false.
            IsUnitsFeet = unit.Equals("Feet");
            IsUnitsNanoseconds = unit.Equals("Nanoseconds");
            IsUnitsMetres = unit.Equals("Metres");
            // On phones each change is published at once; desktop platforms wait for Save.
            if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
            {
                PublishSystemSetting();
            }
        }

        /// <summary>
        /// async void, so the command does not wait for the popup to close or the publish to
        /// finish.
        /// </summary>
        public async void SaveSystemSetting()
        {
            // The popup closes before publishing, so subscribers see the new settings after the
            // page is gone.
            await Application.Current.MainPage.Navigation.PopPopupAsync(true);
            PublishSystemSetting();
        }

        public async void CloseSystemSetting()
        {
            // Pops only when CanPopupPageOpen says the settings page cannot open, which is taken
            // to mean it is already showing.
            if (!PageUtil.CanPopupPageOpen("SystemSettingPage"))
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync(true);
            }
        }
        #endregion Settings Command

        #region Receive from core trm
        /// <summary>
        /// Assigning false goes through the setter, which raises the connection text and colour
        /// changes even though no password check can turn it true.
        /// </summary>
        private void ResetWifiRequest(ResetNetworkRequestEventData data)
        {
            IsConnected = false;
            RaisePropertyChanged("WiFiSsid");
        }
        /// <summary>
        /// Acts only when the reported state differs from the current one. On connect, SFTP is
        /// checked with the saved password: 401 clears that password and marks disconnected; 200
        /// and 403 count as connected; any other code counts as disconnected.
        /// </summary>
        private void WifiChangeStatus(WifiChangeRequestEventData data)
        {
            // Repeated events reporting the state already shown are ignored, so an SFTP check runs
            // only on a real change to connected.
            if (IsConnected != data.IsConnected)
            {
                if (data.IsConnected)
                {
                    // WiFiSsid returns the localized not-connected text when there is no SSID, and
                    // that text is then passed as the host.
                    int status = NetworkUtil.CheckSftpConnection(WiFiSsid, "sftp", Preferences.Get("Password", string.Empty));
                    if (status == 401)
                    {
                        // With the password cleared, the IsConnected setter keeps forcing false
                        // until a new password is saved.
                        Preferences.Set("Password", string.Empty);
                        IsConnected = false;
                    }
                    else if (status == 200 || status == 403)
                    {
                        IsConnected = true;
                    }
                    else
                    {
                        IsConnected = false;
                    }
                }
                else
                {
                    IsConnected = false;
                }

                // Raised inside the change check only, so an unchanged state leaves the SSID
                // binding as it was.
                RaisePropertyChanged("WiFiSsid");
            }
        }
        #endregion Receive from core trm

        #region Send to core trm
        /// <summary>
        /// Sends the current on-page values. XLabelCount goes out as raw text, so it may be empty
        /// or out of range unless XLabelUnfocus ran first.
        /// </summary>
        public void PublishSystemSetting()
        {
            // A new data object is built for each publish from the current property values.
            SystemSettingData data = new SystemSettingData
            {
                ShowGridlines = ShowGridlines,
                AllTipsEnabled = AllTipsEnabled,
                XLabelCount = XLabelCount,
                IsUnitsMetres = IsUnitsMetres,
                IsUnitsFeet = IsUnitsFeet,
                IsUnitsNanoseconds = IsUnitsNanoseconds
            };
            _EventAggregator.GetEvent<SystemSettingEvent>().Publish(data);
        }

        /// <summary>
        /// Navigates inside a NavigationPage, while the UWP and macOS path in OpenWiFiSetting
        /// navigates to the page name alone.
        /// </summary>
        private async Task ShowWifiSetting()
        {
            if (PageUtil.CanPopupPageOpen("WiFiSettingPage"))
            {
                await _NavigationService.NavigateAsync("NavigationPage/WiFiSettingPage");
            }
        }

        /// <summary>
        /// Clamps the count on focus loss: below 5 becomes 5; above the limit, 10 on phones and 30
        /// elsewhere, becomes the limit. For example, 12 on Android becomes "10".
        /// </summary>
        public void XLabelUnfocus()
        {
            // For example, "3" becomes "5", and "25" stays "25" on UWP but becomes "30"? no: it
            // stays, since 25 is within 30, while on Android it becomes "10".
            if (double.TryParse(XLabelCount, out var XCount))
            {
                if (XCount < 5)
                {
                    XLabelCount = 5.ToString();
                }
                else
                {
                    // The phone limit is 10 and the limit elsewhere is 30; the lower limit of 5 is
                    // the same everywhere.
                    double maxCount = (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS") ? 10 : 30;
                    if (XCount > maxCount)
                    {
                        XLabelCount = maxCount.ToString();
                    }
                }
            }
            else if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
            {
                if (string.IsNullOrWhiteSpace(LastFocusedCountValue))
                {
                    XLabelCount = string.Empty;
                }
                else
                {
                    XLabelCount = LastFocusedCountValue;
                }
            }

            // Phones publish on every focus loss, even when the value did not change.
            if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS") PublishSystemSetting();
        }

        public void XLabelTextChanging()
        {
            // Drops non-digits, so "7.5" becomes "75" and a minus sign is lost; the result may be
            // empty.
            XLabelCount = new string(XLabelCount.Where(x => char.IsDigit(x)).ToArray());
            // For example, "12" is flagged on Android and iOS (limit 10) but shown as valid on UWP
            // (limit 30); "4" is flagged everywhere.
            if (double.TryParse(XLabelCount, out var XCount))
            {
                double maxCount = (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS") ? 10 : 30;
                // Only colours the field to flag an out-of-range value; clamping waits for
                // XLabelUnfocus.
                if (XCount < 5 || XCount > maxCount)
                {
                    // UWP and other platforms use different resource keys for the invalid and
                    // valid colours.
                    LabelCountBackgroundColor = Device.RuntimePlatform == "UWP" ? (Color)Application.Current.Resources["UwpInvalidColor"] : (Color)Application.Current.Resources["PrimaryColor"];
                }
                else
                {
                    LabelCountBackgroundColor = Device.RuntimePlatform == "UWP" ? (Color)Application.Current.Resources["LightGray"] : (Color)Application.Current.Resources["PrimaryTitleColor"];
                }
            }
            else
            {
                // An empty entry, left when all characters were removed, is coloured as invalid.
                LabelCountBackgroundColor = Device.RuntimePlatform == "UWP" ? (Color)Application.Current.Resources["UwpInvalidColor"] : (Color)Application.Current.Resources["PrimaryColor"];
            }
        }

        /// <summary>
        /// Forwards the given data unchanged; nothing in this class reads it.
        /// </summary>
        public void PublishMenuSelectionChangeEvent(MenuSelectionChangeEventData data)
        {
            _EventAggregator.GetEvent<MenuSelectionChangeEvent>().Publish(data);
        }

        /// <summary>
        /// Pops only the topmost popup, which is the settings popup when it is the one showing.
        /// </summary>
        public async Task NavigateToHome()
        {
            // Pops only when a popup is open, since PopPopupAsync on an empty stack would fail.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync(true);
            }
        }
        #endregion Send to core trm
        /// <summary>
        /// The null-conditional calls skip publishing when the aggregator or the event lookup is
        /// null.
        /// </summary>
        public void ChangeMainPageVisibility(bool visibility) => _EventAggregator?.GetEvent<MainPageVisibilityEvent>()?.Publish(new MainPageVisibilityEventData { Visibility = visibility });
    }
}

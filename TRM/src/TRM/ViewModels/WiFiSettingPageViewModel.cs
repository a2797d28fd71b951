/*
 * Backs the Wi-Fi settings popup. Initialize loads the stored SSID, password and connection flag
 * from Preferences, and the entries are validated as the user types. The view model connects
 * through the platform INetworkService and saves the credentials back. Setters raise notifications
 * for the colours, texts and enabled state derived from them, and setting IsConnected also hides
 * or shows the entry fields. ConnectNetwork shows a progress popup, connects and saves, shows a
 * result message on UWP and macOS, closes the settings popup elsewhere, and finally publishes
 * ResetNetworkRequestEvent. A connection reported through WifiChangeRequestEvent is rechecked over
 * SFTP before it is accepted.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common.DependencyServiceInterfaces;
using Common.Localizations;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using TRM.Events;
using TRM.PopupPages;
using TRM.Utilities;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Common;
using Rg.Plugins.Popup.Extensions;

namespace TRM.ViewModels
{
    public class WiFiSettingPageViewModel : BindableBase, IInitialize
    {
        #region Private Fields
        IEventAggregator _EventAggregator;
        string _Ssid;
        bool _IsWiFiEntryVisible;
        String _Password;
        bool _IsConnected;
        bool _ShowPasswordError;
        /// <summary>
        /// Blocks repeated Connect taps in the desktop branch of ConnectWifi once it is set false.
        /// </summary>
        bool _AllowAction = true;
        /// <summary>
        /// Starts true, so the password entry is masked until the user toggles it.
        /// </summary>
        bool _IsPassword = true;
        #endregion

        #region ICommands

        public ICommand CloseWifiCommand { get; set; }

        public ICommand ConnectWifiCommand { get; set; }

        public ICommand ShowHidePasswordCommand { get; set; }
        #endregion

        #region Public Fields

        public string Ssid { get { return _Ssid; } set { _Ssid = value; RaisePropertyChanged(nameof(Ssid)); RaisePropertyChanged(nameof(SsidValidationColor)); RaisePropertyChanged(nameof(IsConnectBtnEnabled)); } }
        /// <summary>
        /// A blank or null SSID is shown as N/A.
        /// </summary>
        public string SsidText { get { return string.IsNullOrWhiteSpace(Ssid) ? "N/A" : Ssid; } }

        /// <summary>
        /// Reads Edit only when connected with the entry fields hidden; every other combination
        /// reads Connect.
        /// </summary>
        public string ConnectionEditText { get { return (!IsWiFiEntryVisible && !IsConnected) ? AppResources.Connect : (!IsWiFiEntryVisible && IsConnected) ? AppResources.Edit : AppResources.Connect; } }

        /// <summary>
        /// The flag's own notification fires only on a real change, but the button text is
        /// re-raised on every set.
        /// </summary>
        public bool IsWiFiEntryVisible { get { return _IsWiFiEntryVisible; } set { if (IsWiFiEntryVisible != value) { _IsWiFiEntryVisible = value; RaisePropertyChanged(nameof(IsWiFiEntryVisible)); } RaisePropertyChanged(nameof(ConnectionEditText)); } }

        public string Password { get { return _Password; } set { _Password = value; RaisePropertyChanged(nameof(Password)); RaisePropertyChanged(nameof(PasswordValidationColor)); RaisePropertyChanged(nameof(IsConnectBtnEnabled)); } }

        /// <summary>
        /// Connecting hides the entry fields and disconnecting shows them; every label and colour
        /// derived from the connection state is re-raised here.
        /// </summary>
        public bool IsConnected { get { return _IsConnected; } set { _IsConnected = value; RaisePropertyChanged(nameof(IsConnected)); IsWiFiEntryVisible = !_IsConnected; RaisePropertyChanged(nameof(ConnectionText)); RaisePropertyChanged(nameof(ConnectionBackground)); RaisePropertyChanged(nameof(ConnectionTextColor)); RaisePropertyChanged(nameof(IsNotConnected)); RaisePropertyChanged(nameof(SsidText)); RaisePropertyChanged(nameof(ConnectionEditText)); } }

        public bool IsNotConnected { get { return !IsConnected; } }

        public string ConnectionText { get { return !IsConnected ? AppResources.NotConnected : AppResources.Connected; } }

        /// <summary>
        /// Chooses between two icon-font glyphs depending on whether the password is masked.
        /// </summary>
        public string ShowPasswordText { get { return IsPassword ? "\xf208" : "\xf209"; } }

        public bool ShowPasswordError { get { return _ShowPasswordError; } set { if (_ShowPasswordError != value) { _ShowPasswordError = value; RaisePropertyChanged(nameof(ShowPasswordError)); } } }

        /// <summary>
        /// Needs a non-blank SSID and password, and the password must have at least 8 characters
        /// after trimming: "  abcdefg " trims to 7 and disables the button. PasswordValidationColor
        /// and ConnectWifi count the untrimmed length instead.
        /// </summary>
        public bool IsConnectBtnEnabled { get { return !string.IsNullOrWhiteSpace(Ssid) && !string.IsNullOrWhiteSpace(Password) && !(Password?.Trim().Length < 8); } }

        public bool IsPassword { get { return _IsPassword; } set { _IsPassword = value; RaisePropertyChanged(nameof(IsPassword)); RaisePropertyChanged(nameof(ShowPasswordText)); } }

        public Color ConnectionBackground { get { return IsConnected ? (Color)Application.Current.Resources["WifiConnectedBackColor"] : (Color)Application.Current.Resources["LightPink"]; } }

        public Color ConnectionTextColor { get { return IsConnected ? (Color)Application.Current.Resources["WifiConnectionTextColor"] : (Color)Application.Current.Resources["RedBrown"]; } }

        public Color SsidValidationColor
        {
            get
            {
                // UWP and macOS use a different colour pair from the mobile platforms, and on both
                // a blank SSID gets the warning colour.
                if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.macOS)
                {
                    if (!string.IsNullOrWhiteSpace(Ssid))
                    {
                        return (Color)Application.Current.Resources["LightGray"];
                    }
                    else
                    {
                        return (Color)Application.Current.Resources["WifiNotConnectedTextColor"];
                    }
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(Ssid))
                    {
                        return (Color)Application.Current.Resources["EntryNotValidColor"];
                    }
                    else
                    {
                        return (Color)Application.Current.Resources["SecondaryTitleColor"];
                    }
                }
            }
        }
        public Color PasswordValidationColor
        {
            get
            {
                if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.macOS)
                {
                    // The password is marked invalid when it is blank or shorter than 8
                    // characters, counted without trimming.
                    if (string.IsNullOrWhiteSpace(Password) || Password?.Length < 8)
                    {
                        return (Color)Application.Current.Resources["WifiNotConnectedTextColor"];
                    }
                    else
                    {
                        return (Color)Application.Current.Resources["LightGray"];
                    }
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(Password) || Password?.Length < 8)
                    {
                        return (Color)Application.Current.Resources["EntryNotValidColor"];
                    }
                    else
                    {
                        return (Color)Application.Current.Resources["SecondaryTitleColor"];
                    }
                }

            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="T:WiFiSettingPageViewModel"/> class.
        /// </summary>
        public WiFiSettingPageViewModel(IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;
            CloseWifiCommand = new Command(async () => await CloseWifi());
            ConnectWifiCommand = new Command(async () => await ConnectWifi());
            ShowHidePasswordCommand = new Command(ShowHidePassword);
            _EventAggregator.GetEvent<WifiChangeRequestEvent>().Subscribe(WifiChangeRequest);
        }
        #endregion

        #region Override Function

        public void Initialize(INavigationParameters parameters)
        {
            // ShowPasswordError comes from the navigation parameters and the rest is restored from
            // Preferences. IsConnected is set last because its setter also sets the entry
            // visibility.
            ShowPasswordError = parameters.GetValue<bool>("ShowPasswordError");
            Ssid = (Preferences.Get("Ssid", string.Empty));
            Password = (Preferences.Get("Password", string.Empty));
            IsConnected = (Preferences.Get("IsConnected", false));
        }

        #endregion

        private void ShowHidePassword()
        {
            IsPassword = !IsPassword;
        }

        /// <summary>
        /// Connects the wifi.
        /// </summary>
        private async Task ConnectWifi()
        {
            if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.macOS)
            {
                // Desktop: the settings popup is closed first and then ConnectNetwork runs; the
                // guard drops taps made while this is under way.
                if (!_AllowAction)
                    return;

                _AllowAction = false;
                await Application.Current.MainPage.Navigation.PopPopupAsync();
                await ConnectNetwork();
            }
            else
            {
                // Mobile: when connected with the fields hidden, the first tap only reveals the
                // fields (the Edit state), and a later tap connects.
                if (!IsWiFiEntryVisible && IsConnected)
                {
                    IsWiFiEntryVisible = true;
                    return;
                }
                // Same rule as IsConnectBtnEnabled, except that the length is counted without
                // trimming.
                if (!string.IsNullOrWhiteSpace(Ssid) && !string.IsNullOrWhiteSpace(Password) && (Password?.Count() >= 8))
                {
                    await ConnectNetwork();
                }
            }
        }
        /// <summary>
        /// Closes the wifi.
        /// </summary>
        private async Task CloseWifi()
        {
            // Pops only when a popup is open, so a close with an empty stack does nothing.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync();
            }
        }
        /// <summary>
        /// Wifis the change request.
        /// </summary>
        /// <param name="data">Data.</param>
        private void WifiChangeRequest(WifiChangeRequestEventData data)
        {
            // A reported connection is accepted only if the SFTP check returns 200 or 403, and any
            // other code records not connected. A reported disconnection is taken as it is.
            if (data.IsConnected)
            {
                var response = NetworkUtil.CheckSftpConnection(Ssid, "sftp", Password);
                if (response == (int)System.Net.HttpStatusCode.OK || response == (int)System.Net.HttpStatusCode.Forbidden)
                {
                    IsConnected = data.IsConnected;
                }
                else
                {
                    IsConnected = false;
                }
            }
            else
            {
                IsConnected = data.IsConnected;
            }
        }
        /// <summary>
        /// Saves the wi fi parameters.
        /// </summary>
        /// <param name="ssid">Ssid.</param>
        /// <param name="password">Password.</param>
        public void SaveWiFiParameters(string ssid = null, string password = null)
        {
            // A blank SSID leaves the stored one in place, while a blank or null password clears
            // the stored password.
            ssid = ssid?.Trim();
            if (!string.IsNullOrWhiteSpace(ssid))
            {
                Preferences.Set("Ssid", ssid);
            }
            if (!string.IsNullOrWhiteSpace(password))
            {
                Preferences.Set("Password", password);
            }
            else
            {
                Preferences.Set("Password", string.Empty);
            }


            // These lines only raise notifications; the Ssid and Password properties are not
            // reloaded from Preferences.
            RaisePropertyChanged(nameof(Ssid));
            RaisePropertyChanged(nameof(Password));
        }

        /// <summary>
        /// Connects the network.
        /// </summary>
        public async Task ConnectNetwork()
        {
            // The progress popup stays up until the connect attempt and the save are done.
            await Application.Current.MainPage.Navigation.PushPopupAsync(new ProgressBarPage(AppResources.Connecting));
            // Defaults to 500, so a blank SSID or password skips the connect call; on desktop that
            // ends in the generic failure message.
            var response = 500;
            if (!string.IsNullOrWhiteSpace(Ssid) && !string.IsNullOrWhiteSpace(Password))
            {
                // The SSID is trimmed before connecting, so the trimmed value is also the one
                // saved.
                Ssid = Ssid?.Trim();
                response = (await DependencyService.Get<INetworkService>().ConnectWifi(Ssid, Password)).StatusId;
                CustomAlertPage.AllowExitPopUp = true;
            }
            // On UWP the password is kept only after a 200 response, while other platforms always
            // save it. For example, a 401 on UWP saves the SSID and clears the stored password.
            if (response == (int)System.Net.HttpStatusCode.OK || Device.RuntimePlatform != Device.UWP)
            {
                SaveWiFiParameters(Ssid, Password);
            }
            else
            {
                SaveWiFiParameters(Ssid, null);
            }
            // The progress popup is popped when PageUtil.CanPopupPageOpen returns false for its
            // name.
            if (!PageUtil.CanPopupPageOpen(nameof(ProgressBarPage)))
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync();
            }

            if (Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == Device.macOS)
            {
                // Each status gets its own message: 200 success, 401 invalid password, 408
                // timeout, and any other code a generic failure. Each message is pushed only when
                // CanPopupPageOpen allows it.
                switch (response)
                {
                    case (int)System.Net.HttpStatusCode.OK:
                        if (PageUtil.CanPopupPageOpen(nameof(ImportMessagePage)))
                        {
                            await Application.Current.MainPage.Navigation.PushPopupAsync(new ImportMessagePage(AppResources.ConnectionSuccessfulForNetwork + " \"" + Ssid + "\"", true, null, Common.Localizations.AppResources.Close, false, null, false));
                        }
                        break;
                    case (int)System.Net.HttpStatusCode.Unauthorized:
                        if (PageUtil.CanPopupPageOpen(nameof(ImportMessagePage)))
                        {
                            await Application.Current.MainPage.Navigation.PushPopupAsync(new ImportMessagePage(AppResources.InvalidPassword + " \"" + Ssid + "\"", false, null, Common.Localizations.AppResources.Close, false, null, true));
                        }
                        break;
                    case (int)System.Net.HttpStatusCode.RequestTimeout:
                        if (PageUtil.CanPopupPageOpen(nameof(ImportMessagePage)))
                        {
                            await Application.Current.MainPage.Navigation.PushPopupAsync(new ImportMessagePage(AppResources.Timeout + " \"" + Ssid + "\"", false, null, Common.Localizations.AppResources.Close, false, null, true));
                        }
                        break;
                    default:
                        if (PageUtil.CanPopupPageOpen(nameof(ImportMessagePage)))
                        {
                            await Application.Current.MainPage.Navigation.PushPopupAsync(new ImportMessagePage(AppResources.UnableToConnectToWIFI, false, null, Common.Localizations.AppResources.Close, false, null, false));
                        }
                        break;
                }
            }
            else
            {
                // Other platforms show no message; the settings popup is popped when
                // CanPopupPageOpen returns false for its name.
                if (!PageUtil.CanPopupPageOpen("WiFiSettingPage"))
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
            }
            // Published after every attempt, whatever the response.
            _EventAggregator.GetEvent<ResetNetworkRequestEvent>().Publish(new ResetNetworkRequestEventData() { ResetConnection = true });
        }
    }
}

/*
 * Drives a nine-step guide shown as a popup. The single WalkthroughId (1–9) is the state behind
 * every message, highlight colour, visibility flag, button label and margin, so its setter
 * re-raises change notifications for all of them. Steps 1–8 are tour stops and step 9 is an exit
 * confirmation. NextOption walks the steps, SkipOption jumps to the confirmation while remembering
 * the step it came from, and CancelAlert returns to that step. On steps 2–5 the drawn flyout menu
 * highlights the item whose Id equals the step. Opening the page marks the guide as shown, and
 * ExitGuide saves the checkbox choice and closes every popup.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Common;
using Common.DependencyServiceInterfaces;
using Common.GlobalFlags;
using Common.Localizations;
using Fenberio.TraceViewer.Models;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using TRM.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TRM.ViewModels
{
    public class WalkthroughMobilePageViewModel : BindableBase, INavigationAware
    {
        #region ICommands
        public ICommand NextOrPreviousCommand { get; set; }
        public ICommand SkipCommand { get; set; }
        public ICommand ExitCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ChangeCheckBoxCommand { get; set; }
        public ICommand NavigationCommand { get; set; }
        #endregion

        #region Public Properties

        /// <summary>
        /// Small devices get the narrowest tab (68), then iOS (90), then other platforms (80);
        /// TabTwoWidth follows the same order with 88, 120 and 100.
        /// </summary>
        public double TabOneWidth { get { return Fenberio.TraceViewer.Utilities.DeviceUtil.IsASmallDevice() ? 68 : Device.RuntimePlatform == Device.iOS ? 90 : 80; } }
        public double TabTwoWidth { get { return Fenberio.TraceViewer.Utilities.DeviceUtil.IsASmallDevice() ? 88 : Device.RuntimePlatform == Device.iOS ? 120 : 100; } }
        public ObservableCollection<FlyoutPageItem> FlyoutItems { get { return _FlyoutItems; } set { _FlyoutItems = value; SetProperty(ref _FlyoutItems, value); } }

        public ObservableCollection<WalkthroughData> WalkthroughItems { get { return _WalkthroughItems; } set { SetProperty(ref _WalkthroughItems, value); } }

        /// <summary>
        /// Every step-dependent property below reads WalkthroughId, so each one the view binds must
        /// be re-raised here; a new step-dependent property left out of this list keeps showing the
        /// previous step's value.
        /// </summary>
        public int WalkthroughId { get { return _WalkthroughId; } set { SetProperty(ref _WalkthroughId, value); RaisePropertyChanged(nameof(WalkthroughMessage)); RaisePropertyChanged(nameof(HamburgerBackgroundColor)); RaisePropertyChanged(nameof(WiFiBackgroundColor)); RaisePropertyChanged(nameof(ZoomBackgroundColor)); RaisePropertyChanged(nameof(ActionBackgroundColor)); RaisePropertyChanged(nameof(ActionTabBackgroundColor)); RaisePropertyChanged(nameof(ActionLabelColor)); RaisePropertyChanged(nameof(IsMenuFrameVisible)); RaisePropertyChanged(nameof(IsPreviousVisible)); RaisePropertyChanged(nameof(IsDontShowAgainVisible)); RaisePropertyChanged(nameof(NextBtnText)); RaisePropertyChanged(nameof(IsNextVisible)); RaisePropertyChanged(nameof(IsExitAlertVisible)); RaisePropertyChanged(nameof(IsHamburgerIconVisible)); RaisePropertyChanged(nameof(IsWifiIconVisible)); RaisePropertyChanged(nameof(IsZoomIconVisible)); RaisePropertyChanged(nameof(IsActionIconVisible)); RaisePropertyChanged(nameof(MessageFrameMargin)); RaisePropertyChanged(nameof(ExitLblMargin)); RaisePropertyChanged(nameof(HamburgerColor)); } }

        public bool IsHamburgerIconVisible { get { return WalkthroughId == 1; } }
        public bool IsWifiIconVisible { get { return WalkthroughId == 6; } }
        public bool IsZoomIconVisible { get { return WalkthroughId == 7; } }
        public bool IsActionIconVisible { get { return WalkthroughId == 8; } }

        /// <summary>
        /// Looks up by position, not by WalkthroughData.Id: step n reads element n-1. The items
        /// must stay in Id order and WalkthroughId must stay within 1–9, or the indexer throws; at
        /// 0, for example, it would read index -1.
        /// </summary>
        public string WalkthroughMessage { get { return WalkthroughItems[WalkthroughId - 1].Message; } }

        /// <summary>
        /// Only the active step's icon gets the white highlight background and the others stay
        /// transparent: step 1 is the menu icon, 6 Wi-Fi, 7 zoom and 8 the action tab.
        /// </summary>
        public Color HamburgerBackgroundColor { get { return WalkthroughId == 1 ? (Color)Application.Current.Resources["PrimaryWhite"] : Color.Transparent; } }
        public Color WiFiBackgroundColor { get { return WalkthroughId == 6 ? (Color)Application.Current.Resources["PrimaryWhite"] : Color.Transparent; } }
        public Color ZoomBackgroundColor { get { return WalkthroughId == 7 ? (Color)Application.Current.Resources["PrimaryWhite"] : Color.Transparent; } }
        public Color ActionBackgroundColor { get { return WalkthroughId == 8 ? (Color)Application.Current.Resources["PrimaryWhite"] : Color.Transparent; } }
        public Color ActionTabBackgroundColor { get { return WalkthroughId == 8 ? (Color)Application.Current.Resources["PrimaryColor"] : (Color)Application.Current.Resources["ActionsTabColor"]; } }
        public Color ActionLabelColor { get { return WalkthroughId == 8 ? (Color)Application.Current.Resources["PrimaryWhite"] : (Color)Application.Current.Resources["ActionLabelColor"]; } }

        public Color HamburgerColor { get { return WalkthroughId == 1 ? (Color)Application.Current.Resources["PrimaryColor"] : (Color)Application.Current.Resources["OrangeDark"]; } }

        /// <summary>
        /// Steps 2–5 are the four menu-item stops, which show the opened menu frame.
        /// </summary>
        public bool IsMenuFrameVisible { get { return WalkthroughId == 2 || WalkthroughId == 3 || WalkthroughId == 4 || WalkthroughId == 5; } }
        /// <summary>
        /// Previous is hidden on the first step, on step 8 and on the confirmation prompt, where
        /// CancelAlert is the way back.
        /// </summary>
        public bool IsPreviousVisible { get { return WalkthroughId != 1 && WalkthroughId != 9 && WalkthroughId != 8; } }
        public bool IsDontShowAgainVisible { get { return WalkthroughId == 8 || WalkthroughId == 9; } }

        public bool IsDontShowAgainChecked { get { return _IsDontShowAgainChecked; } set { _IsDontShowAgainChecked = value; SetProperty(ref _IsDontShowAgainChecked, value); } }

        /// <summary>
        /// Step 8 is the last tour stop, so its button reads Got it and a forward tap there exits
        /// the guide instead of advancing to the prompt.
        /// </summary>
        public string NextBtnText { get { return WalkthroughId != 8 ? "Next" : "Got it"; } }
        public bool IsNextVisible { get { return WalkthroughId != 9; } }
        public bool IsExitAlertVisible { get { return WalkthroughId == 9; } }

        public int PreviousWalkthroughId { get { return _PreviousWalkthroughId; } set { _PreviousWalkthroughId = value; SetProperty(ref _PreviousWalkthroughId, value); } }

        /// <summary>
        /// Re-entrancy guard for NextOption: it is cleared while a step change runs, and a tap
        /// arriving in that time is dropped.
        /// </summary>
        bool _AllowNextOption = true;
        public bool AllowNextOption { get { return _AllowNextOption; } set { _AllowNextOption = value; SetProperty(ref _AllowNextOption, value); } }

        public Thickness MessageFrameMargin
        {
            get
            {
                // Portrait: steps 3–5 move the message frame 350 units down. Landscape: on menu
                // steps 2–5 the frame starts to the right of the menu, at 250 plus the left
                // safe-area inset (an inset of 44 gives a left margin of 294). All other cases use
                // 20 left and right.
                if (IsPortrait)
                {
                    if (WalkthroughId == 4 || WalkthroughId == 5 || WalkthroughId == 3)
                    {
                        return new Thickness(20, 350, 20, 0);
                    }
                }
                else
                {
                    if (IsMenuFrameVisible)
                    {
                        return new Thickness(250 + SafeAreaInsetsLeft, 0, 20, 0);
                    }
                }
                return new Thickness(20, 0);
            }
        }

        public Thickness ExitLblMargin
        {
            get
            {
                // Same landscape menu shift as MessageFrameMargin, but without a portrait case.
                if (!IsPortrait && IsMenuFrameVisible)
                {
                    return new Thickness(250 + SafeAreaInsetsLeft, 0, 20, 0);
                }
                return new Thickness(20, 0);
            }
        }

        /// <summary>
        /// Both margins depend on orientation, so they are re-raised whenever it changes.
        /// </summary>
        public bool IsPortrait { get { return _IsPortrait; } set { _IsPortrait = value; SetProperty(ref _IsPortrait, value); RaisePropertyChanged(nameof(MessageFrameMargin)); RaisePropertyChanged(nameof(ExitLblMargin)); } }

        /// <summary>
        /// The left inset feeds the landscape margins, so a new inset re-raises both.
        /// </summary>
        public double SafeAreaInsetsLeft { get { return _SafeAreaInsetsLeft; } set { SetProperty(ref _SafeAreaInsetsLeft, value); RaisePropertyChanged(nameof(ExitLblMargin)); RaisePropertyChanged(nameof(MessageFrameMargin)); } }

        public string LblApplicationVersion { get; set; } = VersionTracking.CurrentVersion;
        #endregion

        #region Private Fields

        readonly INavigationService _NavigationService;
        readonly IEventAggregator _EventAggregator;
        ObservableCollection<FlyoutPageItem> _FlyoutItems;
        ObservableCollection<WalkthroughData> _WalkthroughItems;
        int _WalkthroughId;
        bool _IsDontShowAgainChecked;
        int _PreviousWalkthroughId;
        bool _IsPortrait;
        double _SafeAreaInsetsLeft = 0;
        #endregion

        #region Constructor

        public WalkthroughMobilePageViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
        {
            _NavigationService = navigationService;
            _EventAggregator = eventAggregator;

            // The view passes string parameters: NextOption treats "Previous" as back and anything
            // else as forward, SkipOption ignores "No", and NavigationOption checks for
            // "PreviousBtnCommand".
            NextOrPreviousCommand = new Command<string>(NextOption);
            SkipCommand = new Command<string>(SkipOption);
            ExitCommand = new Command(async () => await ExitGuide());
            CancelCommand = new Command(CancelAlert);
            ChangeCheckBoxCommand = new Command(ChangeCheckBox);
            NavigationCommand = new Command<string>(NavigationOption);
            // Ids 1–5 must stay consecutive and in list order, because ChangeMenuSelection indexes
            // this collection by Id-1; Project Settings starts out selected.
            FlyoutItems = new ObservableCollection<FlyoutPageItem>
            {
                new FlyoutPageItem{Title= AppResources.Home, AutomationId = "MenuHome", IconSource = "\ue917", PageName = "MainPage", Id = 1},
                new FlyoutPageItem{Title= AppResources.ProjectSettings, AutomationId = "MenuProjectSettings", IconSource = "\ue91e",
                    PageName ="ProjectSettingPage", Id = 2, IsSelected = true} ,
                new FlyoutPageItem{Title = AppResources.SystemSettings, AutomationId = "MenuSystemSettings", IconSource = "\ue921", PageName = "SystemSettingPage", Id = 3 },
                new FlyoutPageItem{Title = AppResources.LocalFiles, AutomationId = "LocalFiles", IconSource = "\ue923", PageName = "FilesPage", Id = 4 },
                new FlyoutPageItem{Title= AppResources.FilesOnTv220e, AutomationId = "RemoteFiles", IconSource = "\ue815", PageName = "RemoteFilesPage", Id = 5},
            };
            // Message n belongs to step n, and step 9 holds the exit prompt text;
            // WalkthroughMessage relies on this order.
            WalkthroughItems = new ObservableCollection<WalkthroughData>
            {
                new WalkthroughData{ Id = 1, Message = "You can access the app menu by tapping the icon." },
                new WalkthroughData{ Id = 2, Message = "Tap on Project Settings to view project settings details." },
                new WalkthroughData{ Id = 3, Message = "Tap on System Settings to view system settings details." },
                new WalkthroughData{ Id = 4, Message = "Tap on Local Files to view all TDR, TRW and PDF file from here." },
                new WalkthroughData{ Id = 5, Message = "Tap on Files from TV220E to view the files from TV220E device." },
                new WalkthroughData{ Id = 6, Message = "You can connect to your TV220E device by tapping on the Wi-Fi icon." },
                new WalkthroughData{ Id = 7, Message = "When a file is open, you can tap the icon to zoom out the chart." },
                new WalkthroughData{ Id = 8, Message = "You can tap the button to create a new project, open a project, add a new tdr file or save projects." },
                new WalkthroughData{ Id = 9, Message = "Are you sure you want to exit the guide?" }
            };
            // Set only after WalkthroughItems exists, because this setter notifies
            // WalkthroughMessage, which reads that collection.
            WalkthroughId = 1;
        }
        #endregion

        #region Override Methods
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Set while the guide is open and cleared again by ExitGuide.
            ClsGlobalFlags.controlPopBackFlag = true;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IStatusBarService>().SetStatusBarColor((System.Drawing.Color)(Color)Application.Current.Resources["SecondryColor"]);
            });
            // Marks the guide as shown when it opens; ExitGuide overwrites this with the checkbox
            // result.
            Preferences.Set("ToggleWalkthrough", true);
        }
        #endregion

        #region Private Methods

        void ChangeCheckBox()
        {
            IsDontShowAgainChecked = !IsDontShowAgainChecked;
            // The setter stores the field before SetProperty compares, so SetProperty sees no
            // change and raises nothing; this explicit raise is what updates the checkbox in the
            // view.
            RaisePropertyChanged(nameof(IsDontShowAgainChecked));
        }

        public void NextOption(string parameter)
        {
            if (!AllowNextOption)
                return;

            AllowNextOption = false;

            if (parameter == "Previous")
            {
                // Back stops at step 1.
                if (WalkthroughId > 1)
                {
                    WalkthroughId -= 1;
                    // Landing on steps 2–5 moves the menu highlight to the matching item; for
                    // example, going back from 4 to 3 selects System Settings (Id 3).
                    if (WalkthroughId == 2 || WalkthroughId == 3 || WalkthroughId == 4 || WalkthroughId == 5)
                    {
                        ChangeMenuSelection(WalkthroughId);
                    }
                }
            }
            else
            {
                // Forward never goes past step 8; the prompt is reached only through SkipOption.
                if (WalkthroughId < 9)
                {
                    // On step 8 a forward tap leaves the guide instead of moving to 9.
                    if (WalkthroughId == 8)
                    {
                        ExitGuide();
                        return;
                    }
                    else
                    {
                        WalkthroughId += 1;
                        if (WalkthroughId == 2 || WalkthroughId == 3 || WalkthroughId == 4 || WalkthroughId == 5)
                        {
                            ChangeMenuSelection(WalkthroughId);
                        }
                    }
                }
            }

            AllowNextOption = true;
        }
        public void SkipOption(string parameter)
        {
            // Skip is ignored on step 8 and when the view passes "No". When the prompt is already
            // showing, the stored step is kept, so a later cancel still returns to a real tour
            // step rather than to 9.
            if (WalkthroughId == 8 || parameter == "No")
                return;
            if (WalkthroughId != 9)
                PreviousWalkthroughId = WalkthroughId;
            WalkthroughId = 9;
        }
        /// <summary>
        /// The page's Previous and Cancel buttons: Cancel opens the exit prompt, on the prompt goes
        /// back to the step, and on step 8 (which has no prompt) leaves the guide.
        /// </summary>
        async void NavigationOption(string parameter)
        {
            if (parameter == "PreviousBtnCommand")
                NextOption("Previous");
            else if (IsExitAlertVisible)
                CancelAlert();
            else if (IsActionIconVisible)
                await ExitGuide();
            else
                SkipOption("Yes");
        }
        public async Task ExitGuide()
        {
            // Stores false when Don't show again is ticked and true otherwise.
            Preferences.Set("ToggleWalkthrough", !IsDontShowAgainChecked);
            ClsGlobalFlags.controlPopBackFlag = false;
            // Closes every open popup, the guide included.
            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
        }
        public void CancelAlert()
        {
            // If the prompt was reached without SkipOption recording a step, 0 becomes 9, so
            // cancelling keeps the prompt open instead of setting step 0, which WalkthroughMessage
            // cannot index.
            if (PreviousWalkthroughId == 0)
                PreviousWalkthroughId = 9;
            WalkthroughId = PreviousWalkthroughId;
        }
        private void ChangeMenuSelection(int MenuId)
        {
            // Visits every item by Id and leaves exactly the matching one selected. This relies on
            // Id n sitting at index n-1; for example, MenuId 4 selects Local Files and clears the
            // other four.
            foreach (var id in FlyoutItems.Select(x => x.Id))
            {
                if (id == MenuId)
                {
                    FlyoutItems[id - 1].IsSelected = true;
                }
                else
                {
                    FlyoutItems[id - 1].IsSelected = false;
                }
            }
            // Re-raises the collection property so bindings that read it refresh.
            RaisePropertyChanged(nameof(FlyoutItems));
        }
        #endregion
    }
}

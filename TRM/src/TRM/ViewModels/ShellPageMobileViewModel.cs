/*
 * Backs the mobile flyout shell. Initialize builds the five menu entries, stores the project info
 * passed in or logs an error when it is absent, and then queues the onboarding or walkthrough
 * check. Menu taps run NavigateToPage, which updates preferences for some entries, closes the
 * flyout and navigates inside a new NavigationPage. MenuSelectionChangeEvent messages only move
 * the highlighted entry. Both selection paths share ChangeMenuSelected, which needs each entry's
 * Id to equal its list position plus one.
 */
using Common.DependencyServiceInterfaces;
using Common.Localizations;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Events;
using Fenberio.TraceViewer.Utilities;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TRM.Events;
using TRM.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;


namespace TRM.ViewModels
{
    public class ShellPageMobileViewModel : BindableBase, IInitialize, INavigationAware, INavigatedAware
    {
        private readonly IEventAggregator _EventAggregator;
        private readonly INavigationService _NavigationService;
        private ObservableCollection<FlyoutPageItem> _FlyoutItems;
        private ProjectFileInfo _Info;
        /// <summary>
        /// Backs the flyout's open state; setting it to false is how the menu closes around
        /// navigation.
        /// </summary>
        private bool _IsFlyoutPresented;
        public ICommand NavigateCommand { get; set; }
        public ICommand LinkTappedCommand { get; set; }

        /// <summary>
        /// iOS shows the build number from VersionTracking, while other platforms show the version
        /// string.
        /// </summary>
        public string LblApplicationVersion
        {
            get
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    return VersionTracking.CurrentBuild;
                }
                else
                {
                    return VersionTracking.CurrentVersion;
                }
            }
        }

        /// <summary>
        /// The setter raises a change notification on every assignment, unlike the
        /// SetProperty-based members, which raise one only when the value differs.
        /// </summary>
        public ObservableCollection<FlyoutPageItem> FlyoutItems
        {
            get
            {                
                return _FlyoutItems;
            }
            set
            {
                _FlyoutItems = value;
                RaisePropertyChanged("FlyoutItems");
            }
        }
       public ProjectFileInfo Info
        {
            get
            {
                return _Info;
            }
            set
            {
                SetProperty(ref _Info, value);
            }
        }

       /// <summary>
       /// Raises a notification only on an actual change, so repeated closes do not notify the view
       /// again.
       /// </summary>
       public bool IsFlyoutPresented
       {
           get => _IsFlyoutPresented;
           set
           {
               if (_IsFlyoutPresented != value)
               {
                   _IsFlyoutPresented = value;
                   RaisePropertyChanged(nameof(IsFlyoutPresented));
               }
           }
       }

        public ShellPageMobileViewModel(INavigationService navigationService,
            IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;
            _NavigationService = navigationService;
            // The subscription lets other parts of the app move the menu highlight by publishing a
            // menu Id.
            _EventAggregator.GetEvent<MenuSelectionChangeEvent>().Subscribe(MenuSelectionChange);
            NavigateCommand = new Command<FlyoutPageItem>(NavigateToPage);
            LinkTappedCommand = new Command(async () => await NavigateToHelp());
        }

        #region -- Interface implementation --

        public void Initialize(INavigationParameters parameters)
        {
            // Ids 1 to 5 follow list order, and ChangeMenuSelected indexes the list with Id minus
            // one, so any inserted or reordered entry must keep Id equal to position plus one.
            // Home starts selected.
            FlyoutItems = new ObservableCollection<FlyoutPageItem>
            {
                new FlyoutPageItem
                {
                    Title = AppResources.Home,
                    AutomationId = "MenuHome",
                    IconSource = "\uE917",
                    PageName = "MainPage",
                    Id = 1,
                    IsSelected = true
                },
                new FlyoutPageItem
                {
                    Title = AppResources.ProjectSettings,
                    AutomationId = "MenuProjectSettings",
                    IconSource = "\uE91E",
                    PageName = "ProjectSettingPage",
                    Id = 2
                },

                new FlyoutPageItem
                {
                    Title = AppResources.SystemSettings,
                    AutomationId = "MenuSystemSettings",
                    IconSource = "\uE921",
                    PageName = "SystemSettingPage",
                    Id = 3
                },
                
                new FlyoutPageItem
                {
                    Title = AppResources.LocalFiles,
                    AutomationId = "LocalFiles",
                    IconSource = "\uE923",
                    PageName = "FilesPage",
                    Id = 4
                },
                
                new FlyoutPageItem
                {
                    Title = AppResources.FilesOnTv220e,
                    AutomationId = "RemoteFiles",
                    IconSource = "\uE815",
                    PageName = "RemoteFilesPage",
                    Id = 5
                }
            };

            // Without an Info parameter the shell still starts: an error entry is written through
            // LogUtil and Info keeps its previous value.
            if (parameters.TryGetValue("Info", out ProjectFileInfo projectFileInfo))
            {
                Info = projectFileInfo;
            }
            else
            {
                LogDataModel logModel = new LogDataModel()
                {
                    LogTitle = "App Initialize Error",
                    LogDate = DateTime.Now,
                    Logs = new List<Logs>()
                    {
                        new Logs()
                        {
                            Key = "Status:",
                            Value = "Failed",
                            StatusId = 401
                        },
                        new Logs()
                        {
                            Key = "Exception:",
                            Value = "Info parameter is missing",
                            StatusId = 401
                        }
                    }
                };
                LogUtil.AddLog(logModel);
            }
             // Runs after the menu is built, and its navigation is queued on the main thread
             // rather than run inline.
             OnBoardingCheck();
        }

        #endregion

        #region -- Overrides --

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            
        }

        /// <summary>
        /// Reapplies the status bar colour each time the shell comes back into view.
        /// </summary>
        public void OnNavigatedTo(INavigationParameters parameters)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IStatusBarService>().SetStatusBarColor((Color)Application.Current.Resources["SecondryColor"]);
            });
        }

        #endregion

        #region -- Public helpers --

        /// <summary>
        /// Handler for MenuSelectionChangeEvent; it only moves the highlight and does not navigate.
        /// </summary>
        private async void MenuSelectionChange(MenuSelectionChangeEventData data)
        {
            ChangeMenuSelected(data.MenuId);
        }

        /// <summary>
        /// Example: itemId 4 selects FlyoutItems[3] and unselects the other four; an itemId that
        /// matches no entry clears every selection.
        /// </summary>
        private void ChangeMenuSelected(int itemId)
        {
            var ids = FlyoutItems.Select(x => x.Id);
            foreach (var id in ids)
            {
                if (id == itemId)
                {
                    FlyoutItems[id - 1].IsSelected = true;
                }
                else
                {
                    FlyoutItems[id - 1].IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Publishes a popup-open event with both the select-all and info-trace options turned off.
        /// </summary>
        public void PublishPopupOpenEvent()
        {
            _EventAggregator.GetEvent<PopupOpenEvent>().Publish(new PopupOpenEventData()
            {
                ShowSelectAll = false,
                ShowInfoTrace = false
            });
        }

        public async void NavigateToPage(FlyoutPageItem pageItem)
        {
            // Home (Id 1) only closes the flyout. Local Files (Id 4) first sets AllowTabChange and
            // GlobalFiles to true and SelectedTabIndex to 0 in preferences.
            switch (pageItem?.Id)
            {
                case 1:
                    IsFlyoutPresented = false;
                    break;
                case 4:
                    Preferences.Set("AllowTabChange", true);
                    Preferences.Set("SelectedTabIndex", 0);
                    Preferences.Set("GlobalFiles", true);
                    break;
            };
            // Every entry other than Home navigates to its PageName.
            if (pageItem?.Id != 1)
            {
                // On iOS the navigation is awaited, and PerformNavigation closes the flyout once
                // the page opens.
                if (Device.RuntimePlatform == "iOS")
                {
                    await PerformNavigation(pageItem.PageName);
                }
                else
                {
                    // On other platforms the flyout closes at once and navigation starts 0.2
                    // seconds later from a one-shot timer. Returning false stops the timer after
                    // one run, and the returned task is not awaited.
                    Device.StartTimer(TimeSpan.FromSeconds(0.2), () =>
                    {
                        PerformNavigation(pageItem.PageName);
                        return false;
                    });
                    IsFlyoutPresented = false;
                    await Task.Delay(100);
                }
            }
            // The tapped entry is highlighted after navigation has started, and Home is
            // highlighted too.
            ChangeMenuSelected(pageItem.Id);
        }

        private async Task PerformNavigation(string pageName)
        {
            // When PageUtil.CanPopupPageOpen returns false, nothing happens and the flyout state
            // is left as it is.
            if (PageUtil.CanPopupPageOpen(pageName))
            {
                // The path is NavigationPage followed by the page name, for example
                // NavigationPage/FilesPage for Local Files.
                await _NavigationService.NavigateAsync(nameof(NavigationPage) + '/' + pageName);
                IsFlyoutPresented = false;
            }
        }

        public async Task NavigateToHelp()
        {
            await Browser.OpenAsync(new Uri("http://" + Application.Current.Resources["WebUrl"]), Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
        }
        #endregion

        private void OnBoardingCheck()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                // Example: on first launch ShowOnboarding is absent and defaults to true, so the
                // onboarding page opens. On later launches it is false, so the walkthrough opens
                // unless ToggleWalkthrough is stored as false, which leaves page empty.
                string page = Preferences.Get("ShowOnboarding", true) ? "OnboardingPage" :
                    Preferences.Get("ToggleWalkthrough", true) ? "WalkthroughPageMobile" : string.Empty;

                if (Preferences.Get("ShowOnboarding", true))
                {
                    // The flag is cleared before navigating, so later runs of this check skip
                    // onboarding unless the preference is set back to true.
                    Preferences.Set("ShowOnboarding", false);
                }

                // An empty page means neither screen is due, so no navigation happens.
                if (!string.IsNullOrEmpty(page))
                {
                    await _NavigationService.NavigateAsync(nameof(NavigationPage) + '/' + page);
                }
            });
        }

    }
}

/*
 * Drives a paged onboarding carousel. Navigating to the page builds three items, and the Next,
 * Previous and item-changed commands then move or read OnboardingPosition and derive the flags the
 * view binds to. Next and Previous change the position and the first-position flag directly. The
 * last-position pair is recomputed only when OnboardingItemChangedCommand runs. Next on the last
 * item leaves onboarding by navigating to the walkthrough page instead of advancing.
 */
using Common.DependencyServiceInterfaces;
using Common.GlobalFlags;
using Common.Localizations;
using Prism.Navigation;
using System;
using TRM.Models;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Prism.Mvvm;

namespace TRM.ViewModels
{
    public class OnboardingPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        private readonly INavigationService _NavigationService;
        /// <summary>
        /// Stays null until OnNavigatedTo calls PopulateOnboardingData, and LastPositionReached
        /// reads its Count.
        /// </summary>
        private ObservableCollection<Onboarding> _OnboardingItems;
        /// <summary>
        /// Zero-based index of the shown item. With the three items built here, the commands keep
        /// it from 0 to 2.
        /// </summary>
        private int _OnboardingPosition;
        private bool _IsNotFirstPosition;
        private bool _IsLastPosition;
       

        public ObservableCollection<Onboarding> OnboardingItems
        {
            get => _OnboardingItems;
            set => SetProperty(ref _OnboardingItems, value);
        }

        public int OnboardingPosition
        {
            get => _OnboardingPosition;
            set => SetProperty(ref _OnboardingPosition, value);
        }

        public bool IsNotFirstPosition
        {
            get => _IsNotFirstPosition;
            set => SetProperty(ref _IsNotFirstPosition, value);
        }

        public bool IsLastPosition
        {
            get => _IsLastPosition;
            set => SetProperty(ref _IsLastPosition, value);
        }

        public bool IsNotLastPosition { get => _IsNotLastPosition; set => SetProperty(ref _IsNotLastPosition, value); }

        public ICommand NextCommand { get; private set; }
        public ICommand PreviousCommand { get; private set; }
        public ICommand OnboardingItemChangedCommand { get; private set; }

        /// <summary>
        /// Starts true so the view shows the not-last state before OnboardingItemChangedCommand
        /// first runs; the other flags start false.
        /// </summary>
        bool _IsNotLastPosition = true;
        public OnboardingPageViewModel(INavigationService navigationService)
        {
            _NavigationService = navigationService;
            PreviousCommand = new Command(OnboardingPrevious);
            // Next wraps the async handler so that leaving from the last item can await
            // navigation.
            NextCommand = new Command(async () => await OnboardingNext());
            OnboardingItemChangedCommand = new Command(OnboardingItemChanged);
        }

        /// <summary>
        /// Navigates to the walkthrough page by name through Prism, both as a public call and as
        /// the onboarding exit.
        /// </summary>
        public async Task ShowWalkthrough()
        {
            await _NavigationService.NavigateAsync("WalkthroughPageMobile");
        }

        private async Task ExitOnBoarding()
        {
            await ShowWalkthrough();
        }

        /// <summary>
        /// The position moves back by one. The first-position flag clears on reaching 0.
        /// </summary>
        private void MoveToPreviousPosition()
        {
            OnboardingPosition -= 1;

            if (OnboardingPosition == 0)
            {
                IsNotFirstPosition = false;
            }
        }

        /// <summary>
        /// From any position the commands reach, moving forward lands above 0, so the
        /// first-position flag can be set without a check.
        /// </summary>
        private void MoveToNextPosition()
        {
            OnboardingPosition += 1;
            IsNotFirstPosition = true;
        }

        private bool IsFirstPosition()
        {
            return OnboardingPosition == 0;
        }

        private bool LastPositionReached()
        {
            // With three items the last index is 2, so this is true only at position 2. An empty
            // collection gives -1, which positions moved by these commands never reach.
            return OnboardingPosition == OnboardingItems.Count - 1;
        }

        private void PopulateOnboardingData()
        {
            // A single container image source is created and shared by all three items.
            var containerImage = ImageSource.FromResource("TRM.Resources.Images.onboarding-container.png", typeof(App));
            OnboardingItems = new ObservableCollection<Onboarding>
            {
                new Onboarding
                {
                    // Titles come from localized resources, while the content strings are fixed
                    // English text.
                    Title = AppResources.Graph,
                    Content =  "View all the markers, and details from the graph view. You can also see charts for multiple tdr files with same VoP.",
                    OnboardingBackgroundImage = ImageSource.FromResource("TRM.Resources.Images.OnboardingGraph.png",typeof(App)),
                    ContainerImage = containerImage
                },
                new Onboarding
                {
                    Title = AppResources.Trace,
                    Content =  "You can switch to the Trace list view to see all of the files in the workspace. You can toggle the trace and marker visibility on/off.",
                    OnboardingBackgroundImage = ImageSource.FromResource("TRM.Resources.Images.OnboardingTrace.png",typeof(App)),
                    ContainerImage = containerImage
                },
                new Onboarding
                {
                    Title = AppResources.Menu,
                    Content =  "You can do much more from the different menu options. Go to different settings, manage application preferences and more.",
                    OnboardingBackgroundImage = ImageSource.FromResource("TRM.Resources.Images.OnboardingMenu.png",typeof(App)),
                    ContainerImage = containerImage
                }
            };
        }


        #region -- Command Event Handler --

        private void OnboardingPrevious()
        {
            // At position 0 the command does nothing, so Previous cannot take the position below
            // zero.
            if (!IsFirstPosition())
            {
                MoveToPreviousPosition();
            }
        }

        private async Task OnboardingNext()
        {
            // Example with three items: at position 1, Next moves to 2; at position 2, Next
            // navigates to the walkthrough and the position stays 2.
            if (LastPositionReached())
            {
                await ExitOnBoarding();
            }
            else
            {
                MoveToNextPosition();
            }
        }

        private void OnboardingItemChanged()
        {
            // Recomputes every flag from the current position, including IsLastPosition and
            // IsNotLastPosition, which the Next and Previous paths leave unchanged.
            if (OnboardingPosition > 0)
            {
                IsNotFirstPosition = true;
            }
            else
            {
                IsNotFirstPosition = false;
            }

            if (LastPositionReached())
            {
                IsLastPosition = true;
                IsNotLastPosition = false;
            }
            else
            {
                IsLastPosition = false;
                IsNotLastPosition = true;
            }
        }
        #endregion

        #region -- Overrides --

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Items are rebuilt on every navigation to this page, replacing the collection and
            // raising a change notification; the position is not reset.
            PopulateOnboardingData();
            // The status bar colour is set on the main thread through a platform service taken
            // from DependencyService, using the SecondryColor app resource.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<IStatusBarService>().SetStatusBarColor((Color)Application.Current.Resources["SecondryColor"]);
            });
            // Sets a shared global flag each time this page is shown.
            ClsGlobalFlags.controlPopBackFlag = true;
        }
        #endregion
    }
}

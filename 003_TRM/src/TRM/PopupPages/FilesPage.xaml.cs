using Fenberio.TraceViewer.Utilities;
using Rg.Plugins.Popup.Pages;
using System;
using System.Linq;
using TRM.Events;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TRM.ViewModels;
using System.Net.NetworkInformation;
using Common.GlobalFlags;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilesPage : PopupPage
    {
        /// <summary>
        /// Last vertical offset seen by FileListScrolled; it is compared with the next offset to
        /// tell scrolling up from scrolling down.
        /// </summary>
        private double _PreviousOffset = 0;
        /// <summary>
        /// Extension of the tab being shown; it starts as ".tdr" to match SelectedTabIndex 0 and is
        /// passed to TabSelectionChange when leaving that tab.
        /// </summary>
        private string _PreviousTab = ".tdr";

        public FilesPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                BackgroundColor = Color.Transparent;
            }

            // remove top icon bar on Custom Control from IOS
            if (Device.RuntimePlatform == Device.iOS)
            {
                HasSystemPadding = false;
            }
        }

        // Invoked when the Page is displayed on screen
        //
        protected override void OnAppearing()
        {
            base.OnAppearing();

            NavigationPage.SetIconColor(this, (Color) Application.Current.Resources["PrimaryColor"]);
        }

        // Invoked when the Page is no more display on screen
        //
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Notify selected menu change
            //
            if (BindingContext is FilesPageViewModel vm)
            {
                // Leaving this page publishes menu id 1 so the menu selection can change.
                vm.PublishMenuSelectionChangeEvent(new MenuSelectionChangeEventData() { MenuId = 1 });
            }
        }

        protected override bool OnBackButtonPressed()
        {
            FilesPageViewModel filesPageVM = BindingContext as FilesPageViewModel;

            if (filesPageVM != null)
            {
                // While a file is selected, back is consumed and the flag is raised instead of
                // closing the popup.
                if (filesPageVM.FileIsSelected())
                {
                    // Clearing the selection is left to whatever reads controlPopBackFlag.
                    ClsGlobalFlags.controlPopBackFlag = true;
                    return true;
                }
                else
                {
                    ClsGlobalFlags.controlPopBackFlag = false;
                }
            }            
            
            // Without a FilesPageViewModel, or with no file selected, the default back handling
            // runs.
            return base.OnBackButtonPressed();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            DeviceUtil.ChangeStatusProperty(width, height);
        }

        private void TabItemPressed(object sender, EventArgs e)
        {
            // The handler assumes the sender is a Grid; a different sender type makes grid null
            // and the queued callback throws.
            var grid = sender as Grid;

            var vm = this.BindingContext as FilesPageViewModel;
            if (vm != null && vm.AllowTabChange)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var senderClassID = grid.ClassId;

                    // Tapping the tab that is already selected does nothing, since each branch
                    // only runs when SelectedTabIndex points at another tab.
                    if (senderClassID == "tdrTab")
                    {
                        // Once the tab changed to .tdr, reset browse front display
                        //
                        if (vm.SelectedTabIndex == 1 || vm.SelectedTabIndex == 2)
                        {
                            // The view model is told which tab is being left, not the one being
                            // entered; the first switch away from the initial ".tdr" passes
                            // ".tdr".
                            if (_PreviousTab == ".trw" || _PreviousTab == ".pdf")
                            {
                                vm.TabSelectionChange(_PreviousTab);
                            }

                            // The target panel is faded back in because scrolling may have left it
                            // at opacity 0.
                            _ = this.BrowseTdrFrame.FadeTo(1, 250);
                            _PreviousTab = ".tdr";
                            vm.SelectedTabIndex = 0;
                        }
                    }

                    if (senderClassID == "trwTab")
                    {
                        if (vm.SelectedTabIndex == 0 || vm.SelectedTabIndex == 2)
                        {
                            if (_PreviousTab == ".tdr" || _PreviousTab == ".pdf")
                            {
                                vm.TabSelectionChange(_PreviousTab);
                            }

                            _ = this.BrowseTrwFrame.FadeTo(1, 250);
                            _PreviousTab = ".trw";
                            vm.SelectedTabIndex = 1;

                        }
                    }

                    if (senderClassID == "pdfTab")
                    {
                        if (vm.SelectedTabIndex == 0 || vm.SelectedTabIndex == 1)
                        {
                            if (_PreviousTab == ".tdr" || _PreviousTab == ".trw")
                            {
                                vm.TabSelectionChange(_PreviousTab);
                            }

                            _ = this.BrowsePdfFrame.FadeTo(1, 250);
                            _PreviousTab = ".pdf";
                            vm.SelectedTabIndex = 2;
                        }
                    }
                });
            }
        }

        private async void FileListScrolled(System.Object sender, Xamarin.Forms.ItemsViewScrolledEventArgs e)
        {
            // An offset of zero returns early without updating _PreviousOffset, so the next
            // comparison still uses the last non-zero offset.
            if (e.VerticalOffset == 0)
            {
                return;
            }

            var vm = this.BindingContext as FilesPageViewModel;
            if (vm != null)
            {
                // Don't maipulate the page when vertical scroll offset doesn't change
                if (_PreviousOffset == e.VerticalOffset)
                    return;

                // Scrolling up shows the panel almost at once in 5 ms, while scrolling down hides
                // it over 500 ms.
                if (e.VerticalOffset < _PreviousOffset)
                {
                    // Scroll up
                    //
                    if (vm.IsSelectedTabPdf)
                    {
                        await BrowsePdfFrame.FadeTo(1, 5, Easing.SpringIn);
                    }
                    else if (vm.IsSelectedTabTrw)
                    {
                        await BrowseTrwFrame.FadeTo(1, 5, Easing.SpringIn);
                    }
                    else
                    {
                        await BrowseTdrFrame.FadeTo(1, 5, Easing.SpringIn);
                    }

                    // ShowBrowseFrame is set only after the fade ends, so it follows the finished
                    // animation.
                    vm.ShowBrowseFrame = true;
                }
                else
                {
                    // Scroll down
                    //
                    if (vm.IsSelectedTabPdf)
                    {
                        await BrowsePdfFrame.FadeTo(0, 500, Easing.SpringOut);
                    }
                    else if (vm.IsSelectedTabTrw)
                    {
                        await BrowseTrwFrame.FadeTo(0, 500, Easing.SpringOut);
                    }
                    else
                    {
                        await BrowseTdrFrame.FadeTo(0, 500, Easing.SpringOut);
                    }

                    vm.ShowBrowseFrame = false;
                }
                // The offset is stored after the awaited fade, so scroll events that arrive during
                // the fade still compare against the older offset.
                _PreviousOffset = e.VerticalOffset;
            }
        }

        #region Taps
        private void NavBarFilesBackTapped(object sender, EventArgs e)
        {
            FilesPageViewModel vm = this.BindingContext as FilesPageViewModel;

            if (vm != null)
            {
                // The nav bar back button follows the same rule as the hardware back button, but
                // returns to the main page itself.
                if (vm.FileIsSelected())
                {
                    ClsGlobalFlags.controlPopBackFlag = true;
                    return;
                }
                else
                {
                    ClsGlobalFlags.controlPopBackFlag = false;
                    vm.NavigateToMainPage();
                }               
            }            
        }
        #endregion
    }
}

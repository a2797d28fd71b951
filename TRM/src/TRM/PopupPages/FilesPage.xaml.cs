/*
 * Backs a popup page that lists files under three tabs (.tdr, .trw and .pdf) and leaves the file
 * logic to a FilesPageViewModel taken from BindingContext. The tab handler and the scroll handler
 * share two fields: the last tab extension and the last vertical scroll offset. These decide which
 * browse frame is faded and which extension is passed to the view model's TabSelectionChange. Both
 * back paths, the hardware back button and the navigation bar tap, first ask the view model
 * whether a file is selected. They then set a global pop-back flag before anything else happens.
 */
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
using Xamarin.CommunityToolkit.Effects;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilesPage : PopupPage
    {
        /// <summary>
        /// Last recorded vertical offset of the file list, compared with each new scroll event to
        /// tell scrolling up from scrolling down.
        /// </summary>
        private double _PreviousOffset = 0;
        /// <summary>
        /// Extension of the tab shown before the current press; it starts as ".tdr" to match tab
        /// index 0.
        /// </summary>
        private string _PreviousTab = ".tdr";

        public FilesPage()
        {
            InitializeComponent();

            // On iOS and Android the popup background is made transparent; other platforms keep
            // the default.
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
                // Leaving this page publishes a menu selection change with MenuId 1, but only when
                // the binding context is a FilesPageViewModel.
                vm.PublishMenuSelectionChangeEvent(new MenuSelectionChangeEventData() { MenuId = 1 });
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // When a file is selected, the flag is set and true is returned, which consumes the
            // back press so the page stays open. Otherwise the flag is cleared and the default
            // back handling runs. With no view model, the flag is left as it was.
            FilesPageViewModel filesPageVM = BindingContext as FilesPageViewModel;

            if (filesPageVM != null)
            {
                if (filesPageVM.FileIsSelected())
                {
                    ClsGlobalFlags.controlPopBackFlag = true;
                    return true;
                }
                else
                {
                    ClsGlobalFlags.controlPopBackFlag = false;
                }
            }            
            
            return base.OnBackButtonPressed();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Passes every new page size to DeviceUtil so it can react to size or orientation
            // changes.
            DeviceUtil.ChangeStatusProperty(width, height);
        }

        /// <summary>
        /// Tab indexes are 0 for .tdr, 1 for .trw and 2 for .pdf. A press is ignored unless the
        /// view model allows tab changes. Pressing the tab already selected does nothing, because
        /// each branch checks that the current index is one of the other two. Example: on .trw
        /// (index 1), a press on tdrTab calls TabSelectionChange(".trw"), fades BrowseTdrFrame in
        /// over 250 ms, stores ".tdr" and sets the index to 0.
        /// </summary>
        private void TabItemPressed(object sender, EventArgs e)
        {
            var grid = sender as Grid;

            var vm = this.BindingContext as FilesPageViewModel;
            if (vm != null && vm.AllowTabChange)
            {
                // The tab switch and the frame fade are posted to the main thread, because they
                // change UI state and bound view model properties.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var senderClassID = grid.ClassId;

                    if (senderClassID == "tdrTab")
                    {
                        // Once the tab changed to .tdr, reset browse front display
                        //
                        if (vm.SelectedTabIndex == 1 || vm.SelectedTabIndex == 2)
                        {
                            if (_PreviousTab == ".trw" || _PreviousTab == ".pdf")
                            {
                                // The outgoing tab's extension goes to the view model before
                                // _PreviousTab is overwritten with the new one.
                                vm.TabSelectionChange(_PreviousTab);
                            }

                            // The fade task is discarded on purpose, so the index update below
                            // does not wait for the 250 ms animation.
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

        /// <summary>
        /// Fades the current tab's browse frame in when the list scrolls up and out when it scrolls
        /// down, then records the offset. Example: offsets 120 then 80 give 80 &lt; 120, a scroll
        /// up, so the frame fades in and ShowBrowseFrame becomes true.
        /// </summary>
        private async void FileListScrolled(System.Object sender, Xamarin.Forms.ItemsViewScrolledEventArgs e)
        {
            // An offset of exactly zero returns before _PreviousOffset is updated. The next
            // nonzero offset is then compared with the last nonzero one.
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

                // The frame is picked by the view model's IsSelectedTabPdf, then IsSelectedTabTrw,
                // and falls back to the .tdr frame.
                if (e.VerticalOffset < _PreviousOffset)
                {
                    // Scroll up
                    //
                    if (vm.IsSelectedTabPdf)
                    {
                        // Showing is nearly instant (5 ms), while hiding below takes 500 ms.
                        // ShowBrowseFrame only changes after the awaited fade finishes.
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
                // The offset is recorded only after the fade completes. Events that arrive during
                // the await still compare against the older offset.
                _PreviousOffset = e.VerticalOffset;
            }
        }

        /// <summary>
        /// Builds one file row in code as a three-column grid: a 36-wide select button, a
        /// star-width name and date stack, and a 36-wide options button, with a thin separator
        /// below. Bindings that use source: this reach the page's view model through
        /// "BindingContext.X". Binding "." passes the row's own item as the command parameter.
        /// </summary>
        private View CreateFileItemView()
        {
            var selectButton = new Button
            {
                Padding = new Thickness(0),
                AutomationId = "SelectBtn",
                BackgroundColor = Color.Transparent,
                FontFamily = "Icon",
                FontSize = 28,
                HeightRequest = 28,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 28
            };
            Grid.SetColumn(selectButton, 0);
            selectButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.TapSelectFile", source: this));
            selectButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            selectButton.SetBinding(Button.TextProperty, new Binding("SelectionIcon"));
            selectButton.SetBinding(Button.TextColorProperty, new Binding("SelectionIconColor"));

            var nameLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                TextColor = FindColor("TextColorDark")
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

            var dateLabel = new Label
            {
                FontSize = 14,
                TextColor = FindColor("PrimaryTextColor")
            };
            dateLabel.SetBinding(Label.TextProperty, new Binding("CreatedDate", stringFormat: "{0:yyyy-MM-dd}"));

            var timeLabel = new Label
            {
                FontSize = 14,
                TextColor = FindColor("PrimaryTextColor")
            };
            // The "hh:mm tt" format gives a 12-hour time such as "02:05 PM", shown next to the
            // yyyy-MM-dd date.
            timeLabel.SetBinding(Label.TextProperty, new Binding("CreatedDate", stringFormat: "{0:hh:mm tt}"));

            var dateStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 18,
                Children = { dateLabel, timeLabel }
            };

            var fileStack = new StackLayout
            {
                Margin = new Thickness(10, 0),
                AutomationId = "TrwFileStk",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { nameLabel, dateStack }
            };
            Grid.SetColumn(fileStack, 1);
            // A TouchEffect command makes a tap on the name and date area open the file. The
            // select button toggles selection instead.
            fileStack.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.TapCommandOpen", source: this));
            fileStack.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));

            var moreButton = new Button
            {
                Padding = new Thickness(0),
                AutomationId = "TrwFileMoreBtn",
                BackgroundColor = Color.Transparent,
                FontFamily = "TrweIcon",
                FontSize = 18,
                HeightRequest = 28,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "\uE93D",
                TextColor = FindColor("SecondryColor"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 32
            };
            Grid.SetColumn(moreButton, 2);
            TouchEffect.SetNativeAnimation(moreButton, true);
            moreButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.TapFileOption", source: this));
            moreButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

            // Two data triggers on the page's ShowSelectAll hide the options button when it
            // matches "true" and show it when it matches "false".
            var hideTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("BindingContext.ShowSelectAll", source: this),
                Value = "true"
            };
            hideTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            moreButton.Triggers.Add(hideTrigger);

            var showTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("BindingContext.ShowSelectAll", source: this),
                Value = "false"
            };
            showTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            moreButton.Triggers.Add(showTrigger);

            var grid = new Grid
            {
                Margin = new Thickness(18, 0),
                Padding = new Thickness(6, 10),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(36) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(36) }
                }
            };
            grid.Children.Add(selectButton);
            grid.Children.Add(fileStack);
            grid.Children.Add(moreButton);

            var separator = new BoxView
            {
                BackgroundColor = FindColor("ListSeparator"),
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            return new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { grid, separator }
            };
        }

        /// <summary>
        /// Looks up the key in the page's own resources first and falls back to the application
        /// resources. The value is cast directly to Color.
        /// </summary>
        private Color FindColor(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }

        #region Taps
        private void NavBarFilesBackTapped(object sender, EventArgs e)
        {
            // Mirrors OnBackButtonPressed for the navigation bar button. With a file selected, it
            // only sets the flag and stays on the page. Otherwise it clears the flag and asks the
            // view model to navigate to the main page. Without a view model, nothing happens.
            FilesPageViewModel vm = this.BindingContext as FilesPageViewModel;

            if (vm != null)
            {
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

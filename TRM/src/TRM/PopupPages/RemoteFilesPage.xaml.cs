/*
 * Shows a popup page that lists remote files and builds each row in code, using a desktop layout
 * or a phone/tablet layout chosen once by device idiom. Row controls bind their commands to the
 * page's view model and pass the row's own item as the parameter, so taps, selection toggles and
 * option menus are handled there rather than in this code-behind. The page and the view model
 * share state through ClsGlobalFlags.controlPopBackFlag. Appearing clears it, and both back paths
 * set it to true instead of closing while a file is selected. A view model property change named
 * ShowToastMessage shows a snackbar, and leaving the page publishes a menu selection event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common.GlobalFlags;
using Fenberio.TraceViewer.CustomRenderer;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Utilities;
using TRM.Events;
using TRM.ViewModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RemoteFilesPageViewModel = TRM.ViewModels.RemoteFilesPageViewModel;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteFilesPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        public RemoteFilesPage()
        {
            InitializeComponent();
            // The idiom is read once here. On desktop the page gets the grid-with-checkbox rows;
            // on any other idiom it gets the button-based rows from FileItemTemplate. Both
            // templates are passed as factories, so a fresh row tree is built for each cell.
            RemoteFilesList.ItemTemplate = DeviceInfo.Idiom == DeviceIdiom.Desktop ? CreateFileItemTemplate() : new DataTemplate(new FileItemTemplate().LoadDataTemplate);

            if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            else
            {
                BackgroundColor = Color.Transparent;
                NavigationPage.SetHasNavigationBar(this, true);

                if (Device.RuntimePlatform == "iOS")
                {
                    HasSystemPadding = false;
                }
            }

            // The subscription happens only if the binding context is already the view model at
            // this point, right after InitializeComponent. A context assigned later gets no toast
            // handler. The handler is never removed.
            if (BindingContext is RemoteFilesPageViewModel remoteFilePageViewModel)
            {
                remoteFilePageViewModel.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName.Equals("ShowToastMessage"))
                    {
                        ShowToast();
                    }
                };
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Cleared on every appearance, so a value left by an earlier visit does not carry into
            // this one.
            ClsGlobalFlags.controlPopBackFlag = false;
            // Focus on the import button is forced only on these two runtimes. Other platforms
            // skip the wait entirely.
            if (Device.RuntimePlatform == "UWP" || Device.RuntimePlatform == "macOS")
            {
                await Task.Run(() =>
                {
                    // This loop runs on a pool thread and only exits once IsVisible is true, so
                    // the button receives Focus once the page is visible. If the page never
                    // becomes visible, the loop never ends.
                    while (!IsVisible)
                    {
                        Task.Delay(50).Wait();
                    }

                    // Focus must be set on the UI thread, so the call is marshalled back from the
                    // pool thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ImportFilesBtn.Focus();
                    });
                });
            }
        }

        protected override void OnDisappearing()
        {
            // After the base call, the view model, if it is the binding context, publishes a menu
            // selection change with MenuId 1. With any other binding context nothing is published.
            base.OnDisappearing();
            (BindingContext as RemoteFilesPageViewModel)?.PublishMenuSelectionChangeEvent(
                new MenuSelectionChangeEventData { MenuId = 1 });
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is RemoteFilesPageViewModel remoteFilesPageViewModel)
            {
                // Returning true consumes the hardware back press. While a file is selected, the
                // page stays open and only the shared flag records the request. With nothing
                // selected, the flag is cleared and the base handling runs.
                if (remoteFilesPageViewModel.FileIsSelected())
                {
                    ClsGlobalFlags.controlPopBackFlag = true;
                    return true;
                }

                ClsGlobalFlags.controlPopBackFlag = false;
            }

            // Also reached when the binding context is not the view model; in that case the flag
            // is left untouched.
            return base.OnBackButtonPressed();
        }

        private void ShowToast()
        {
            // Runs on the main thread because the snackbar is a UI element. The 500 ms delay comes
            // first, and the snackbar then lasts 1000 ms. So it appears about half a second after
            // the property change and disappears about a second later.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await Task.Delay(500);
                    // Both colors are read from application resources by key and cast to Color. A
                    // missing key or a non-color value throws, which lands in the catch below.
                    var toastMessage = new SnackBarOptions
                    {
                        MessageOptions = new MessageOptions()
                        {
                            Message = "File Imported Successfully",
                            Foreground = (Color)Application.Current.Resources["PrimaryWhite"],
                            Font = Font.SystemFontOfSize(16),
                            Padding = new Thickness(20),
                        },
                        Duration = TimeSpan.FromMilliseconds(1000),
                        CornerRadius = new Thickness(4),
                        BackgroundColor = (Color)Application.Current.Resources["ToastBackgroundColor"],
                    };

                    await this.showToast.DisplaySnackBarAsync(toastMessage);
                }
                catch (Exception ex)
                {
                    // Any failure here, including the snackbar call, is recorded as a log entry
                    // instead of propagating. Because this is an async lambda handed to
                    // BeginInvokeOnMainThread, an escaping exception would not return to
                    // ShowToast's caller.
                    var logData = new LogDataModel()
                    {
                        LogTitle = "Show Toast in File on TV220 Error",
                        LogDate = DateTime.Now,
                        Logs = new List<Logs>()
                        {
                            new Logs() { Key = "Status:", Value = "Failed", StatusId = 401 },
                            new Logs() { Key = "Exception:", Value = ex.Message, StatusId = 401 },
                        },
                    };
                    LogUtil.AddLog(logData);
                }
            });
        }

        /// <summary>
        /// Wired to every desktop row checkbox. CheckedChanged also fires when the Checked binding
        /// changes the value, so CheckAllData runs for programmatic changes as well as clicks.
        /// </summary>
        private void CheckBoxCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            (BindingContext as RemoteFilesPageViewModel)?.CheckAllData();
        }

        /// <summary>
        /// The navigation-bar counterpart of OnBackButtonPressed. With a file selected, it only
        /// sets the flag and leaves the page open; otherwise it clears the flag and awaits
        /// CloseRemoteFiles. Nothing happens if the binding context is not the view model.
        /// </summary>
        private async void NavBarRemoteFilesBackTapped(object sender, EventArgs e)
        {
            if (BindingContext is RemoteFilesPageViewModel remoteFilesPageViewModel)
            {
                if (remoteFilesPageViewModel.FileIsSelected())
                {
                    ClsGlobalFlags.controlPopBackFlag = true;
                }
                else
                {
                    ClsGlobalFlags.controlPopBackFlag = false;
                    await remoteFilesPageViewModel.CloseRemoteFiles();
                }
            }
        }

        private DataTemplate CreateFileItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // A LightGray entry in the page's own resources wins over the application one. If
                // neither dictionary has the key, the application indexer throws when the row is
                // built.
                var borderColor = Resources.TryGetValue("LightGray", out var pageColor)
                    ? pageColor
                    : Application.Current.Resources["LightGray"];

                var frame = new Frame
                {
                    Padding = new Thickness(0),
                    BorderColor = (Color)borderColor,
                    CornerRadius = 0f
                };

                var stackLayout = new StackLayout
                {
                    Padding = new Thickness(4)
                };

                var tapGesture = new TapGestureRecognizer();
                // The command comes from the binding context of the element named RemoteFilePage,
                // found by name lookup. The parameter binding "." passes the row's own item, so
                // the handler knows which file was tapped.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.TapFileCommand", source: this.FindByName<object>("RemoteFilePage")));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                stackLayout.GestureRecognizers.Add(tapGesture);

                // The fixed 60-unit first column holds the checkbox, and the details take all
                // remaining width.
                var rowGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(60) },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var checkBox = new CustomCheckBox
                {
                    Margin = new Thickness(10, 0, 0, 0),
                    AutomationId = "TracesCheckbox"
                };
                Grid.SetColumn(checkBox, 0);
                checkBox.CheckedChanged += CheckBoxCheckedChanged;
                checkBox.HorizontalOptions = LayoutOptions.Start;
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("Checked"));
                rowGrid.Children.Add(checkBox);

                // Star weights 1.5, 1.5 and 2 share what is left after the fixed 40-unit column.
                // For example, with 440 units available, 400 remain and split into 120 for name,
                // 120 for date and 160 for size. No child is placed in the fourth column.
                var detailsGrid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(40) }
                    }
                };
                Grid.SetColumn(detailsGrid, 1);

                // The negative left margin pulls the name five units toward the checkbox column.
                var nameLabel = new Label
                {
                    Margin = new Thickness(-5, 0, 0, 0),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                detailsGrid.Children.Add(nameLabel);

                var dateLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(dateLabel, 1);
                // Shows month/day/four-digit year, then a 12-hour time without a leading zero on
                // the hour, followed by the AM/PM marker.
                dateLabel.SetBinding(Label.TextProperty, new Binding("ModifiedDate", stringFormat: "{0:MM/dd/yyyy h:mm tt}"));
                detailsGrid.Children.Add(dateLabel);

                var sizeLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(sizeLabel, 2);
                // Size is shown as bound with " Kb" appended; no unit conversion happens here.
                sizeLabel.SetBinding(Label.TextProperty, new Binding("Size", stringFormat: "{0} Kb"));
                detailsGrid.Children.Add(sizeLabel);

                rowGrid.Children.Add(detailsGrid);
                stackLayout.Children.Add(rowGrid);
                frame.Content = stackLayout;

                return new ViewCell { View = frame };
            });
        }

        private sealed partial class FileItemTemplate {
            internal object LoadDataTemplate() {
                // FindAncestor walks up the visual tree to the enclosing RemoteFilesPage. Each
                // command binding below therefore resolves against that page's binding context
                // rather than the row's item.
                var pageSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(RemoteFilesPage));

                var cell = new ViewCell();
                var grid = new Grid();
                grid.Margin = new Thickness(18d, 0d);
                grid.Padding = new Thickness(6d, 0d);
                // Fixed 36-unit columns on both sides hold the select and more buttons, and the
                // middle column stretches to fill the rest.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36d) });

                var selectBtn = new Button();
                Grid.SetColumn(selectBtn, 0);
                selectBtn.Padding = new Thickness(0d);
                selectBtn.AutomationId = "SelectBtn";
                selectBtn.BackgroundColor = Color.Transparent;
                // The selection glyph and its color come from the item itself (SelectionIcon,
                // SelectionIconColor). The tap goes to TapSelectFile with the item as the
                // parameter.
                selectBtn.SetBinding(Button.CommandProperty, new Binding("BindingContext.TapSelectFile", source: pageSource));
                selectBtn.SetBinding(Button.CommandParameterProperty, new Binding("."));
                selectBtn.FontFamily = "Icon";
                selectBtn.FontSize = 28d;
                selectBtn.HorizontalOptions = LayoutOptions.StartAndExpand;
                selectBtn.SetBinding(Button.TextProperty, new Binding("SelectionIcon"));
                selectBtn.SetBinding(Button.TextColorProperty, new Binding("SelectionIconColor"));
                selectBtn.VerticalOptions = LayoutOptions.FillAndExpand;
                selectBtn.WidthRequest = 36d;
                grid.Children.Add(selectBtn);

                var stackLayout = new StackLayout();
                Grid.SetColumn(stackLayout, 1);
                stackLayout.Margin = new Thickness(14d, 10d);
                // TouchEffect makes the whole name-and-date area one tap target that calls
                // TapCommandOpen with the row item.
                stackLayout.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.TapCommandOpen", source: pageSource));
                stackLayout.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                stackLayout.AutomationId = "RemoteFileStk";
                stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
                stackLayout.Spacing = 0d;
                stackLayout.VerticalOptions = LayoutOptions.CenterAndExpand;

                var label = new Label();
                label.FontAttributes = FontAttributes.Bold;
                label.FontSize = 16d;
                label.SetBinding(Label.TextProperty, new Binding("Name"));
                // SetDynamicResource keeps the color tied to the resource key, so later changes to
                // that key repaint existing rows.
                label.SetDynamicResource(Label.TextColorProperty, "TextColorDark");
                stackLayout.Children.Add(label);

                var dateStack = new StackLayout();
                dateStack.Orientation = StackOrientation.Horizontal;
                dateStack.Spacing = 18d;

                var dateLabel = new Label();
                dateLabel.FontSize = 14d;
                // Date and time are bound to the same ModifiedDate value but shown as two labels:
                // a year-month-day date and a zero-padded 12-hour time.
                dateLabel.SetBinding(Label.TextProperty, new Binding("ModifiedDate", stringFormat: "{0:yyyy-MM-dd}"));
                dateLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
                dateStack.Children.Add(dateLabel);

                var timeLabel = new Label();
                timeLabel.FontSize = 14d;
                timeLabel.SetBinding(Label.TextProperty, new Binding("ModifiedDate", stringFormat: "{0:hh:mm tt}"));
                timeLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
                dateStack.Children.Add(timeLabel);

                stackLayout.Children.Add(dateStack);
                grid.Children.Add(stackLayout);

                var moreBtn = new Button();
                Grid.SetColumn(moreBtn, 2);
                moreBtn.Padding = new Thickness(0d);
                // Turns on the native press animation for the more button.
                TouchEffect.SetNativeAnimation(moreBtn, true);
                moreBtn.AutomationId = "BtnTdrFileMore";
                moreBtn.BackgroundColor = Color.Transparent;
                moreBtn.SetBinding(Button.CommandProperty, new Binding("BindingContext.TapFileOption", source: pageSource));
                moreBtn.SetBinding(Button.CommandParameterProperty, new Binding("."));
                moreBtn.FontFamily = "TrweIcon";
                moreBtn.FontSize = 18d;
                moreBtn.HorizontalOptions = LayoutOptions.StartAndExpand;
                moreBtn.Text = "\uE93D";
                moreBtn.SetDynamicResource(Button.TextColorProperty, "SecondryColor");
                moreBtn.VerticalOptions = LayoutOptions.FillAndExpand;
                moreBtn.WidthRequest = 36d;

                // The two triggers compare ShowSelectAll against the strings "true" and "false".
                // The first hides the more button and the second shows it again. If the value
                // matches neither, no trigger applies and the button keeps its default visibility.
                var hideTrigger = new DataTrigger(typeof(Button));
                hideTrigger.Binding = new Binding("BindingContext.ShowSelectAll", source: pageSource);
                hideTrigger.Value = "true";
                hideTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                moreBtn.Triggers.Add(hideTrigger);

                var showTrigger = new DataTrigger(typeof(Button));
                showTrigger.Binding = new Binding("BindingContext.ShowSelectAll", source: pageSource);
                showTrigger.Value = "false";
                showTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                moreBtn.Triggers.Add(showTrigger);

                grid.Children.Add(moreBtn);
                cell.View = grid;
                return cell;
            }
        }
    }
}

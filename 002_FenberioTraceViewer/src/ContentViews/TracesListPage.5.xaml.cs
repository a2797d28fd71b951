using System;
using Fenberio.TraceViewer.CustomRenderer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenberio.TraceViewer.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TracesListPage : ContentView
    {
        public TracesListPage()
        {
            InitializeComponent();
            // The template must be built before the platform checks below, and it always is, since
            // the constructor sets it unconditionally.
            LoadDataTemplate();

            // Platforms other than iOS and Android fall through untouched and keep the XAML scroll
            // bar settings.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    string version = DeviceInfo.VersionString;
                    // If the OS version string does not parse, neither branch runs and the scroll
                    // bars keep whatever visibility the XAML gave them.
                    bool success = Version.TryParse(version, out Version v);

                    if (success)
                    {
                        // Scroll bars are hidden from iOS 13 upward; below that they stay at the
                        // platform default.
                        if (v.Major >= 13)
                        {
                            EventsListView.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
                            EventsListView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
                        }
                        else
                        {
                            EventsListView.HorizontalScrollBarVisibility = ScrollBarVisibility.Default;
                            EventsListView.VerticalScrollBarVisibility = ScrollBarVisibility.Default;
                        }
                    }

                    break;

                case Device.Android:
                    EventsListView.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
                    EventsListView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;

                    break;
            }
        }
        #region DataTemplate

        /// <summary>
        /// Builds the row template in code: a borderless frame around a one-row, five-column grid
        /// holding the visibility check box, name, converted time, details switch and more-actions
        /// button.
        /// </summary>
        private void LoadDataTemplate()
        {
            // The factory runs once per realised row, so every control and handler below is new
            // for each row; the handlers therefore receive the row's own control as sender.
            DataTemplate = new DataTemplate(() =>
            {
                TapGestureRecognizer showEventDetails = new TapGestureRecognizer();

                Frame eventFrame = new Frame
                {
                    StyleId = "EventInfoFrame",
                    Padding = 0,
                    AutomationId = "EventInfoFrame",
                    BorderColor = Color.Transparent,
                    IsClippedToBounds = true
                };

                // Tapping anywhere on the frame that no child control handles expands the row.
                showEventDetails.Tapped += EventExpanderTapped;
                eventFrame.GestureRecognizers.Add(showEventDetails);

                // Column widths are in the ratio 0.5 : 1 : 1 : 1 : 0.5, so the check box and menu
                // button each take a tenth of the row width and the three middle columns a fifth
                // each.
                Grid grid = new Grid
                {
                    BackgroundColor = (Color) Application.Current
                        .Resources["PrimaryWhite"],
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(.5, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(.5, GridUnitType.Star)}
                    }
                };

                CustomCheckBox visibilityCheckbox = new CustomCheckBox
                {
                    StyleId = "EventVisibilityCheckbox",
                    AutomationId = "EventVisibilityCheckbox",
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Color = (Color) Application.Current
                        .Resources["SecondaryTitleColor"]
                };

                // The binding is set before the CheckedChanged handler is attached, but the
                // handler still fires whenever a bound IsVisible change updates the check box, not
                // only on user taps.
                visibilityCheckbox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsVisible"));
                visibilityCheckbox.CheckedChanged += OnEventVisibilityChanged;
                grid.Children.Add(visibilityCheckbox);

                Label eventTextLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = (Color) Application.Current
                        .Resources["PrimaryTitleColor"],
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                eventTextLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                grid.Children.Add(eventTextLabel, 1, 0);

                Label eventServerTimeMsLabel = new Label
                {
                    TextColor = (Color) Application.Current
                        .Resources["PrimaryTitleColor"],
                    Margin = new Thickness(0, 0, 5, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // The time text comes through the "timeToUnits" converter; the cast throws if that
                // application resource is missing or is not an IValueConverter.
                eventServerTimeMsLabel.SetBinding(Label.TextProperty,
                    new Binding("TimeToEventAdjusted", converter: (IValueConverter) Application
                        .Current
                        .Resources["timeToUnits"]));

                grid.Children.Add(eventServerTimeMsLabel, 2, 0);

                Switch detailsSwitch = new Switch
                {
                    AutomationId = "DetailsSwitch",
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    ThumbColor = new OnPlatform<Color>
                    {
                        Platforms =
                        {
                            new On
                            {
                                Platform = new[] {Device.Android},
                                Value = (Color) Application.Current
                                    .Resources["SecondaryTitleColor"]
                            }
                        }
                    }
                };

                // As with the check box, Toggled also fires when the bound ShowDetails value
                // changes the switch.
                detailsSwitch.SetBinding(Switch.IsToggledProperty,
                    new Binding("ShowDetails"));

                detailsSwitch.Toggled += DetailsSwitchToggled;
                grid.Children.Add(detailsSwitch, 3, 0);

                Button eventDetailsMenu = new Button
                {
                    AutomationId = "EventsMoreBtn",
                    Margin = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    FontFamily = "TrweIcon",
                    Padding = 0,
                    Text = "\ue93d",
                    TextColor = (Color) Application.Current
                        .Resources["PrimaryTitleColor"],
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // The command is taken from the list's binding context rather than the row's,
                // because each row is bound to a single event; the event itself is passed as the
                // parameter.
                eventDetailsMenu.SetBinding(Button.CommandProperty,
                    new Binding("BindingContext.EventsMoreCommand", source: TracesList));
                eventDetailsMenu.SetBinding(Button.CommandParameterProperty, new Binding("."));

                grid.Children.Add(eventDetailsMenu, 4, 0);

                eventFrame.Content = grid;

                return eventFrame;
            });
        }
        #endregion
    }
}

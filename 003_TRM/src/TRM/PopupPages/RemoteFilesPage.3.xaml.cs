using Common.Localizations;
using Crc64;
using Fenberio.TraceViewer.CustomRenderer;
using Renci.SshNet;
using Renci.SshNet.Common;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
    public partial class RemoteFilesPage : PopupPage
    {
        private DataTemplate CreateFileItemTemplate()
        {
            // This factory runs once per row, so every cell gets its own views and its own
            // CheckedChanged subscription.
            return new DataTemplate(() =>
            {
                // Page resources win over app resources; if neither has "LightGray", the app
                // indexer throws, and the cast below throws if the value is not a Color.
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
                // The source is looked up by name each time a cell is built; if no element named
                // "RemoteFilePage" is found, the source is null and the path resolves against the
                // row's file item, so taps run nothing.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.TapFileCommand", source: this.FindByName<object>("RemoteFilePage")));
                // "." passes the row's own file item as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                stackLayout.GestureRecognizers.Add(tapGesture);

                // The fixed 60-unit first column holds the checkbox; the rest goes to the details
                // grid.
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
                // The handler is attached before the IsChecked binding, so a row whose item
                // already has Checked true raises CheckedChanged as soon as the binding applies.
                checkBox.CheckedChanged += CheckBoxCheckedChanged;
                checkBox.HorizontalOptions = LayoutOptions.Start;
                checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("Checked"));
                rowGrid.Children.Add(checkBox);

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
                // A ModifiedDate of 14:05 on 3 March 2024 shows as "03/03/2024 2:05 PM".
                dateLabel.SetBinding(Label.TextProperty, new Binding("ModifiedDate", stringFormat: "{0:MM/dd/yyyy h:mm tt}"));
                detailsGrid.Children.Add(dateLabel);

                var sizeLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(sizeLabel, 2);
                // Size is shown as given with " Kb" appended; nothing here converts bytes to
                // kilobytes.
                sizeLabel.SetBinding(Label.TextProperty, new Binding("Size", stringFormat: "{0} Kb"));
                detailsGrid.Children.Add(sizeLabel);

                rowGrid.Children.Add(detailsGrid);
                stackLayout.Children.Add(rowGrid);
                frame.Content = stackLayout;

                return new ViewCell { View = frame };
            });
        }
    }
}

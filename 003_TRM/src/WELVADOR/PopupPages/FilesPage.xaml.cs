using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WELVADOR.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FilesPage : PopupPage
    {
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
            // Column indexes 0, 1 and 2 must match the three column definitions in the grid below.
            Grid.SetColumn(selectButton, 0);
            // Row bindings resolve against the file item, so page-level commands are reached
            // through this page's BindingContext instead.
            selectButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.TapSelectFile", source: this));
            // "." passes the whole file item as the command parameter, not one of its properties.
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
            // "hh" is a 12-hour clock with "tt" for AM/PM, so 14:05 shows as "02:05 PM"; the date
            // label above shows the same value as "yyyy-MM-dd".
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
            // TouchEffect makes the name and date area tappable; tapping it opens the file through
            // the page's command, with the item as parameter.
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

            // The trigger compares against the string "true"; Xamarin.Forms converts Value to the
            // bound property's type before comparing, so a bool ShowSelectAll matches here.
            var hideTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("BindingContext.ShowSelectAll", source: this),
                Value = "true"
            };
            hideTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            moreButton.Triggers.Add(hideTrigger);

            // Both triggers are needed because a trigger's setter reverts only when its own
            // condition stops matching; the explicit "false" case sets visibility back to true.
            var showTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("BindingContext.ShowSelectAll", source: this),
                Value = "false"
            };
            showTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            moreButton.Triggers.Add(showTrigger);

            // The outer columns are 36 wide to fit the 28 and 32 wide buttons; the star column
            // gives the file text all remaining width.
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

            // A 0.5-high line set to End so it stays at the bottom under each row.
            var separator = new BoxView
            {
                BackgroundColor = FindColor("ListSeparator"),
                HeightRequest = 0.5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            // Wraps the grid and separator so each list item is one view.
            return new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children = { grid, separator }
            };
        }

        /// <summary>
        /// Looks up the page's own resources first, then the application's; a key missing from both
        /// throws, and a non-Color value fails the cast.
        /// </summary>
        private Color FindColor(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }
    }
}

using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace WELVADOR.PopupPages {
    public partial class RemoteFilesPage : global::Rg.Plugins.Popup.Pages.PopupPage {
        private sealed partial class FileItemTemplate {
            /// <summary>
            /// Builds one list row as a three-column grid: a 36-unit select button, a star-width
            /// name and date column, and a 36-unit "more" button. The centre column gets whatever
            /// width is left, so long names narrow only that column.
            /// </summary>
            internal object LoadDataTemplate() {
                // Row commands are bound through the ancestor page's BindingContext, because the
                // row's own BindingContext is the file item. Each command gets that item as its
                // parameter through the "." binding.
                var pageSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(RemoteFilesPage));

                var cell = new ViewCell();
                var grid = new Grid();
                grid.Margin = new Thickness(18d, 0d);
                grid.Padding = new Thickness(6d, 0d);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36d) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(36d) });

                var selectBtn = new Button();
                Grid.SetColumn(selectBtn, 0);
                selectBtn.Padding = new Thickness(0d);
                selectBtn.AutomationId = "SelectBtn";
                selectBtn.BackgroundColor = Color.Transparent;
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
                // Tapping is handled by TouchEffect on the stack layout rather than a button, so
                // the whole text area opens the file. The select and "more" buttons sit in their
                // own columns and keep their own taps.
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
                label.SetDynamicResource(Label.TextColorProperty, "TextColorDark");
                stackLayout.Children.Add(label);

                var stackLayout1 = new StackLayout();
                stackLayout1.Orientation = StackOrientation.Horizontal;
                stackLayout1.Spacing = 18d;

                var label1 = new Label();
                label1.FontSize = 14d;
                // Both labels bind the same ModifiedDate, split into date and time. For 14:05 on 3
                // March 2024, these show "2024-03-03" and "02:05 PM". "hh" is the 12-hour clock,
                // so "tt" is needed to tell morning from afternoon.
                label1.SetBinding(Label.TextProperty, new Binding("ModifiedDate", stringFormat: "{0:yyyy-MM-dd}"));
                label1.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
                stackLayout1.Children.Add(label1);

                var label2 = new Label();
                label2.FontSize = 14d;
                label2.SetBinding(Label.TextProperty, new Binding("ModifiedDate", stringFormat: "{0:hh:mm tt}"));
                label2.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
                stackLayout1.Children.Add(label2);

                stackLayout.Children.Add(stackLayout1);
                grid.Children.Add(stackLayout);

                var moreBtn = new Button();
                Grid.SetColumn(moreBtn, 2);
                moreBtn.Padding = new Thickness(0d);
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

                // The two triggers compare ShowSelectAll with the strings "true" and "false", not
                // with bool values. While select-all is on the button is hidden, and when it turns
                // off the button is shown again. If ShowSelectAll matches neither value, IsVisible
                // keeps its default and the button stays shown.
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

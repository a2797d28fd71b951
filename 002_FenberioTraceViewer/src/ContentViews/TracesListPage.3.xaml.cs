using System;
using Common.Localizations;
using Fenberio.TraceViewer.CustomRenderer;
using Fenberio.TraceViewer.Helper;
using Fenberio.TraceViewer.Helper.ChangingPositionMessage;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Expander = Xamarin.CommunityToolkit.UI.Views.Expander;

namespace Fenberio.TraceViewer.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TracesListPage : ContentView
    {
        public TracesListPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the visual tree for one trace row; each call yields a fresh tree with its own
        /// name scope, so it can serve as a per-item template.
        /// </summary>
        private View CreateTraceItemView()
        {
            var itemStack = new StackLayout { Spacing = 0d };
            var nameScope = new NameScope();
            // A separate name scope per row lets several rows register the same names
            // ("HeaderGrid", "DeleteTraceMobileBtn", "EventsListStk") without clashing, and lets
            // handlers find these elements by name relative to the row.
            NameScope.SetNameScope(itemStack, nameScope);

            // A Selected state that sets the background to transparent keeps a selected row from
            // taking the list's selection highlight.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(new VisualState { Name = "Normal" });
            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            commonStates.States.Add(selectedState);
            // The group is attached to the root of the row, since the list's selection state is
            // applied to the item's root view.
            VisualStateManager.GetVisualStateGroups(itemStack).Add(commonStates);

            var outerGrid = new Grid { VerticalOptions = LayoutOptions.Start };
            outerGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryWhite");

            var expander = new Expander { AutomationId = "ExpanderHeaderTrace" };

            // Header
            var headerGrid = new Grid
            {
                Padding = new Thickness(0d),
                AutomationId = "HeaderGrid",
                HeightRequest = 66d
            };
            headerGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryWhite");
            nameScope.RegisterName("HeaderGrid", headerGrid);
            // StyleId is filled in only when nothing else has set it, so an existing value is
            // kept; the same pattern follows for the delete button and the events stack.
            if (headerGrid.StyleId == null)
            {
                headerGrid.StyleId = "HeaderGrid";
            }

            var headerTap = new TapGestureRecognizer();
            // The binding source is the list control, not the row, because the row's
            // BindingContext is the trace item and the command sits on the page's view model.
            headerTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.TraceSelectCommand", source: TraceListMobileCv));
            // Binding "." passes the whole row item to the command as its parameter.
            headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            headerGrid.GestureRecognizers.Add(headerTap);

            var headerColorBox = new BoxView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 6d
            };
            // The same trace colour is bound again to the strip in the expanded content, so the
            // colour bar runs down the full height of an expanded row.
            headerColorBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Trace.TraceColor"));
            headerGrid.Children.Add(headerColorBox);

            var headerStack = new StackLayout
            {
                Padding = new Thickness(10d, 0d),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };

            var traceCheckBox = new CustomCheckBox
            {
                AutomationId = "CheckBoxTrace",
                HorizontalOptions = LayoutOptions.Start
            };
            // The handler is attached before IsChecked is bound, so it also fires when the binding
            // first pushes Trace.IsVisible into the box.
            traceCheckBox.CheckedChanged += OnTraceVisibilityChanged;
            traceCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("Trace.IsVisible"));
            traceCheckBox.SetDynamicResource(VisualElement.StyleProperty, "TdrHeaderCheckBox");
            traceCheckBox.SetDynamicResource(CheckBox.ColorProperty, "SecondaryTitleColor");
            headerStack.Children.Add(traceCheckBox);

            var fileNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            fileNameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelFileName");
            fileNameLabel.SetBinding(Label.TextProperty, new Binding("FileNameTrimmed"));
            fileNameLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTitleColor");
            headerStack.Children.Add(fileNameLabel);

            var actionsStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };

            var arrowLabel = new Label
            {
                Margin = new Thickness(5d, 0d),
                AutomationId = "LblTraceArrow",
                FontFamily = "TrweIcon",
                FontSize = 20d,
                MinimumWidthRequest = 25d,
                Text = "\uE929",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 25d
            };
            arrowLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryTitleColor");
            var arrowTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                Value = "True"
            };
            arrowTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "\uE810" });
            arrowLabel.Triggers.Add(arrowTrigger);
            actionsStack.Children.Add(arrowLabel);

            var infoButton = new Button { AutomationId = "BtnInfoTrace" };
            // As with the header tap, the command is looked up on the list's BindingContext and
            // receives the row item.
            infoButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.TraceInfoCommand", source: TracesList));
            infoButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            infoButton.SetDynamicResource(VisualElement.StyleProperty, "BtnTraceInfo");
            infoButton.Text = "\uE93F";
            infoButton.SetDynamicResource(Button.TextColorProperty, "SecondaryTitleColor");
            infoButton.WidthRequest = 35d;
            actionsStack.Children.Add(infoButton);

            var deleteButton = new Button
            {
                Margin = new Thickness(0d),
                Padding = new Thickness(0d),
                AutomationId = "DeleteTraceMobileBtn",
                BackgroundColor = Color.Transparent,
                FontFamily = "TrweIcon",
                FontSize = 20d,
                Text = "\uE816",
                WidthRequest = 38d
            };
            // Delete goes through a click handler in code-behind rather than a bound command.
            deleteButton.Clicked += DeleteTraceClicked;
            deleteButton.SetDynamicResource(Button.TextColorProperty, "RedBrown");
            // Registered by name so that code-behind can reach this button within the row's name
            // scope.
            nameScope.RegisterName("DeleteTraceMobileBtn", deleteButton);
            if (deleteButton.StyleId == null)
            {
                deleteButton.StyleId = "DeleteTraceMobileBtn";
            }
            actionsStack.Children.Add(deleteButton);

            headerStack.Children.Add(actionsStack);
            headerGrid.Children.Add(headerStack);
            expander.Header = headerGrid;

            // Expanded content
            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var contentColorBox = new BoxView
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 6d
            };
            // Spanning both rows keeps the colour strip beside both the details block and the
            // events panel.
            Grid.SetRowSpan(contentColorBox, 2);
            contentColorBox.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Trace.TraceColor"));
            contentGrid.Children.Add(contentColorBox);

            // Details form a 3x2 grid: captions in column 0 (Device, Cable, Vp) and bound values
            // in column 1, one row each.
            var detailsGrid = new Grid
            {
                Padding = new Thickness(24d, 16d),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            var deviceCaption = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FormattedText = new FormattedString { Spans = { new Span { Text = AppResources.Device }, new Span { Text = ":" } } }
            };
            deviceCaption.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(deviceCaption, 0);
            Grid.SetColumn(deviceCaption, 0);
            detailsGrid.Children.Add(deviceCaption);

            var deviceValue = new Label
            {
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            deviceValue.SetDynamicResource(VisualElement.StyleProperty, "LabelDeviceModel");
            deviceValue.SetBinding(Label.TextProperty, new Binding("Device.DummyModelName"));
            deviceValue.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(deviceValue, 0);
            Grid.SetColumn(deviceValue, 1);
            detailsGrid.Children.Add(deviceValue);

            var cableCaption = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FormattedText = new FormattedString { Spans = { new Span { Text = AppResources.Cable }, new Span { Text = ":" } } }
            };
            cableCaption.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(cableCaption, 1);
            Grid.SetColumn(cableCaption, 0);
            detailsGrid.Children.Add(cableCaption);

            var cableValue = new Label
            {
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            cableValue.SetBinding(Label.TextProperty, new Binding("Cable.Name"));
            cableValue.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(cableValue, 1);
            Grid.SetColumn(cableValue, 1);
            detailsGrid.Children.Add(cableValue);

            var vpCaption = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FormattedText = new FormattedString { Spans = { new Span { Text = AppResources.Vp }, new Span { Text = ":" } } }
            };
            vpCaption.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(vpCaption, 2);
            Grid.SetColumn(vpCaption, 0);
            detailsGrid.Children.Add(vpCaption);

            var vpValue = new Label
            {
                FontSize = 12d,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            vpValue.SetBinding(Label.TextProperty, new Binding("Cable.DisplayVp"));
            vpValue.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            Grid.SetRow(vpValue, 2);
            Grid.SetColumn(vpValue, 1);
            detailsGrid.Children.Add(vpValue);

            contentGrid.Children.Add(detailsGrid);

            // Events panel
            var eventsFrame = new Frame
            {
                Margin = new Thickness(18d, 0d, 10d, 18d),
                Padding = new Thickness(10d),
                CornerRadius = 10f,
                VerticalOptions = LayoutOptions.Start
            };
            // Row 1 of the content grid places the events panel under the details grid, which sits
            // in row 0 by default.
            Grid.SetRow(eventsFrame, 1);
            eventsFrame.SetDynamicResource(Frame.BorderColorProperty, "FrameShadowColor");
            // The frame's property changes are watched by a code-behind handler attached here,
            // before its style is applied.
            eventsFrame.PropertyChanged += EventInfoFramePropertyChanged;
            eventsFrame.SetDynamicResource(VisualElement.StyleProperty, "FrameEventList");

            var eventsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                }
            };

            // Five header columns with weights 0.5:1:1:1:0.5; with a 400 px width that gives 50,
            // 100, 100, 100 and 50 px. Only the first four columns get headers, and the check box
            // fills the first.
            var eventsHeaderGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
                }
            };
            eventsHeaderGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryWhite");

            var allEventsCheckBox = new CustomCheckBox
            {
                AutomationId = "CheckBoxEvents",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(allEventsCheckBox, 0);
            // As with the trace check box, the handler is attached before the binding, so the
            // first binding update also reaches it.
            allEventsCheckBox.CheckedChanged += OnAllEventsVisibilityChanged;
            // One check box drives Trace.IsAllEventsVisible, so all events are shown or hidden
            // together.
            allEventsCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("Trace.IsAllEventsVisible"));
            allEventsCheckBox.SetDynamicResource(CheckBox.ColorProperty, "SecondaryTitleColor");
            eventsHeaderGrid.Children.Add(allEventsCheckBox);

            var nameHeader = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = AppResources.Name,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(nameHeader, 1);
            nameHeader.SetDynamicResource(Label.TextColorProperty, "PrimaryTitleColor");
            eventsHeaderGrid.Children.Add(nameHeader);

            var timeDistanceHeader = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Text = AppResources.TimeDistance,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(timeDistanceHeader, 2);
            timeDistanceHeader.SetDynamicResource(Label.TextColorProperty, "PrimaryTitleColor");
            eventsHeaderGrid.Children.Add(timeDistanceHeader);

            var detailsHeader = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = AppResources.Details,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(detailsHeader, 3);
            detailsHeader.SetDynamicResource(Label.TextColorProperty, "PrimaryTitleColor");
            eventsHeaderGrid.Children.Add(detailsHeader);

            eventsGrid.Children.Add(eventsHeaderGrid);

            // The list sits in row 1 of the events grid, under the header in row 0.
            var eventsListGrid = new Grid();
            Grid.SetRow(eventsListGrid, 1);
            Grid.SetColumn(eventsListGrid, 0);

            var eventsListStack = new StackLayout { AutomationId = "EventsListStk" };
            // Registered by name so code-behind can locate the events stack within this row.
            nameScope.RegisterName("EventsListStk", eventsListStack);
            if (eventsListStack.StyleId == null)
            {
                eventsListStack.StyleId = "EventsListStk";
            }
            // BindableLayout builds one child per item in Trace.Events; an empty collection leaves
            // the stack with no children.
            eventsListStack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Trace.Events"));
            eventsListStack.SetDynamicResource(VisualElement.StyleProperty, "EventsListStack");
            // Each event row comes from CreateEventItemView, which the DataTemplate calls once per
            // item.
            BindableLayout.SetItemTemplate(eventsListStack, new DataTemplate(CreateEventItemView));
            eventsListGrid.Children.Add(eventsListStack);

            eventsGrid.Children.Add(eventsListGrid);
            eventsFrame.Content = eventsGrid;
            contentGrid.Children.Add(eventsFrame);

            expander.Content = contentGrid;
            outerGrid.Children.Add(expander);
            itemStack.Children.Add(outerGrid);

            // The separator is added outside the expander, so it stays under the row whether the
            // row is expanded or collapsed.
            var separator = new BoxView
            {
                HeightRequest = 1.8,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "ListSeparator");
            itemStack.Children.Add(separator);

            return itemStack;
        }
    }
}

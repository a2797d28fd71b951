using Fenberio.TraceViewer.CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	[XamlFilePath ("PopupPages\\ProjectSettingPage.xaml")]
	public partial class ProjectSettingPage : PopUpBase {
		/// <summary>
		/// Builds the template root for one option: column 0 holds the three stacked indicator
		/// circles, column 1 holds the option's own content.
		/// </summary>
		private object LoadDataTemplate () {
			var contentTemplate = new Grid ();
			INameScope nameScope = new NameScope ();
			NameScope.SetNameScope (contentTemplate, nameScope);

			var uncheckEllipse = new Ellipse ();
			var checkEllipse = new Ellipse ();
			var checkSecondaryEllipse = new Ellipse ();
			// Each ellipse is registered in the root's name scope so the visual state setters
			// below can find it by TargetName; renaming one here without renaming its setters
			// leaves that setter with no target.
			nameScope.RegisterName ("UncheckEllipse", uncheckEllipse);
			if (uncheckEllipse.StyleId == null)
				uncheckEllipse.StyleId = "UncheckEllipse";
			nameScope.RegisterName ("CheckEllipse", checkEllipse);
			if (checkEllipse.StyleId == null)
				checkEllipse.StyleId = "CheckEllipse";
			nameScope.RegisterName ("CheckSecondaryEllipse", checkSecondaryEllipse);
			if (checkSecondaryEllipse.StyleId == null)
				checkSecondaryEllipse.StyleId = "CheckSecondaryEllipse";

			// "25,Auto" gives the indicator a fixed 25-unit column, just wider than the 24-unit
			// circles, while the content column sizes to fit.
			contentTemplate.SetValue (Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter ().ConvertFromInvariantString ("25,Auto"));

			// The states only swap opacity, so all three ellipses stay in layout and keep their
			// size whichever state is active.
			var checkedState = new VisualState { Name = "Checked" };
			checkedState.Setters.Add (new Setter { TargetName = "CheckEllipse", Property = VisualElement.OpacityProperty, Value = 1d });
			checkedState.Setters.Add (new Setter { TargetName = "CheckSecondaryEllipse", Property = VisualElement.OpacityProperty, Value = 1d });
			checkedState.Setters.Add (new Setter { TargetName = "UncheckEllipse", Property = VisualElement.OpacityProperty, Value = 0d });

			var uncheckedState = new VisualState { Name = "Unchecked" };
			uncheckedState.Setters.Add (new Setter { TargetName = "CheckEllipse", Property = VisualElement.OpacityProperty, Value = 0d });
			uncheckedState.Setters.Add (new Setter { TargetName = "CheckSecondaryEllipse", Property = VisualElement.OpacityProperty, Value = 0d });
			uncheckedState.Setters.Add (new Setter { TargetName = "UncheckEllipse", Property = VisualElement.OpacityProperty, Value = 1d });

			var checkedStates = new VisualStateGroup { Name = "CheckedStates" };
			checkedStates.States.Add (checkedState);
			checkedStates.States.Add (uncheckedState);
			var visualStateGroups = new VisualStateGroupList ();
			visualStateGroups.Add (checkedStates);
			// The state groups sit on the template root, so "Checked" and "Unchecked" are switched
			// on that root, not on the ellipses.
			contentTemplate.SetValue (VisualStateManager.VisualStateGroupsProperty, visualStateGroups);

			var indicatorGrid = new Grid ();
			indicatorGrid.SetValue (Grid.ColumnProperty, 0);
			indicatorGrid.SetValue (View.HorizontalOptionsProperty, LayoutOptions.End);
			indicatorGrid.SetValue (View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);

			uncheckEllipse.SetValue (Element.AutomationIdProperty, "UncheckEllipse");
			uncheckEllipse.Fill = GetResourceBrush ("PrimaryWhite");
			uncheckEllipse.SetValue (VisualElement.HeightRequestProperty, 24d);
			uncheckEllipse.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Center);
			uncheckEllipse.Stroke = GetResourceBrush ("BluePrimaryLighterShade");
			uncheckEllipse.SetValue (Shape.StrokeThicknessProperty, 2d);
			uncheckEllipse.SetValue (View.VerticalOptionsProperty, LayoutOptions.Center);
			uncheckEllipse.SetValue (VisualElement.WidthRequestProperty, 24d);
			indicatorGrid.Children.Add (uncheckEllipse);

			checkEllipse.SetValue (Element.AutomationIdProperty, "CheckEllipse");
			checkEllipse.SetValue (VisualElement.HeightRequestProperty, 24d);
			checkEllipse.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Center);
			checkEllipse.Stroke = GetResourceBrush ("SecondaryTitleColor");
			checkEllipse.SetValue (Shape.StrokeThicknessProperty, 2d);
			checkEllipse.SetValue (View.VerticalOptionsProperty, LayoutOptions.Center);
			checkEllipse.SetValue (VisualElement.WidthRequestProperty, 24d);
			indicatorGrid.Children.Add (checkEllipse);

			checkSecondaryEllipse.SetValue (Element.AutomationIdProperty, "CheckSecondaryEllipse");
			checkSecondaryEllipse.Fill = GetResourceBrush ("SecondaryTitleColor");
			// The 12-unit filled dot sits centred inside the 24-unit ring, giving the filled look
			// when checked.
			checkSecondaryEllipse.SetValue (VisualElement.HeightRequestProperty, 12d);
			checkSecondaryEllipse.SetValue (View.HorizontalOptionsProperty, LayoutOptions.Center);
			checkSecondaryEllipse.Stroke = GetResourceBrush ("SecondaryTitleColor");
			checkSecondaryEllipse.SetValue (View.VerticalOptionsProperty, LayoutOptions.Center);
			checkSecondaryEllipse.SetValue (VisualElement.WidthRequestProperty, 12d);
			indicatorGrid.Children.Add (checkSecondaryEllipse);

			contentTemplate.Children.Add (indicatorGrid);

			var contentPresenter = new ContentPresenter ();
			contentPresenter.SetValue (Grid.ColumnProperty, 1);
			contentPresenter.SetValue (View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
			contentTemplate.Children.Add (contentPresenter);

			return contentTemplate;
		}

		/// <summary>
		/// Looks in this page's resources first and falls back to the application's; a Color is
		/// wrapped in a SolidColorBrush, and a missing key or any other type yields null.
		/// </summary>
		private Brush GetResourceBrush (string key) {
			object value = null;
			// If the page lookup fails, value may have been reset, so the application lookup
			// overwrites it.
			if (Resources == null || !Resources.TryGetValue (key, out value))
				Application.Current?.Resources?.TryGetValue (key, out value);
			if (value is Color color)
				return new SolidColorBrush (color);
			return value as Brush;
		}
	}
}

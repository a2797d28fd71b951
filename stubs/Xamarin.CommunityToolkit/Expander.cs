// Stand-in for Xamarin.CommunityToolkit: Expander (a header that shows or hides its content when tapped).
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class Expander : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Expander)b).Rebuild());
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null, propertyChanged: (b, o, n) => ((Expander)b).Rebuild());
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), null, propertyChanged: (b, o, n) => ((Expander)b).Rebuild());

        readonly TapGestureRecognizer _headerTap = new TapGestureRecognizer();

        public Expander()
        {
            Spacing = 0;
            _headerTap.Tapped += (s, e) => IsExpanded = !IsExpanded;
        }

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public void ForceUpdateSize() => InvalidateLayout();

        /// <summary>
        /// Content is shown or hidden at once through IsVisible; the toolkit's Expander animates
        /// the change, which this stub does not.
        /// </summary>
        void Rebuild()
        {
            foreach (var child in Children)
                child.GestureRecognizers.Remove(_headerTap);
            Children.Clear();
            if (Header != null)
            {
                Header.GestureRecognizers.Add(_headerTap);
                Children.Add(Header);
            }
            if (Content != null)
            {
                Content.IsVisible = IsExpanded;
                Children.Add(Content);
            }
        }
    }
}

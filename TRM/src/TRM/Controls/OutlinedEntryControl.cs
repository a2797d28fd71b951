using Xamarin.Forms;

namespace TRM.Controls
{
    /// <summary>
    /// Entry with an outline colour, BorderColor, which the pages bind to their validation colour.
    /// </summary>
    public class OutlinedEntryControl : Entry
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(OutlinedEntryControl), Color.Default);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
    }
}

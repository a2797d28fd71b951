/*
 * Extends the outlined entry with five bindable properties that XAML can set or bind: an icon
 * glyph, margins for the text and the placeholder, a password flag and a flag for the show/hide
 * toggle. Each property only stores its value through GetValue and SetValue, and this class reacts
 * to none of them itself.
 */
using Xamarin.Forms;

namespace TRM.Controls
{
    /// <summary>
    /// Outlined entry with a leading icon glyph, margins for the text and the placeholder and, for
    /// passwords, a show/hide flag.
    /// </summary>
    public class OutlinedEntryFocusedControl : OutlinedEntryControl
    {
        /// <summary>
        /// A null default means no glyph is given.
        /// </summary>
        public static readonly BindableProperty EntryIconProperty =
            BindableProperty.Create(nameof(EntryIcon), typeof(string), typeof(OutlinedEntryFocusedControl), null);

        /// <summary>
        /// Defaults to 8 on every side, so the text is inset even when a page sets nothing.
        /// </summary>
        public static readonly BindableProperty EntryMarginProperty =
            BindableProperty.Create(nameof(EntryMargin), typeof(Thickness), typeof(OutlinedEntryFocusedControl), new Thickness(8));

        /// <summary>
        /// default(Thickness) is zero on all sides.
        /// </summary>
        public static readonly BindableProperty PlaceholderMarginProperty =
            BindableProperty.Create(nameof(PlaceholderMargin), typeof(Thickness), typeof(OutlinedEntryFocusedControl), default(Thickness));

        /// <summary>
        /// Both flags default to false and are set independently; setting one does not change the
        /// other.
        /// </summary>
        public static readonly BindableProperty IsPasswordEntryProperty =
            BindableProperty.Create(nameof(IsPasswordEntry), typeof(bool), typeof(OutlinedEntryFocusedControl), false);

        public static readonly BindableProperty IsShowHidePasswordVisibleProperty =
            BindableProperty.Create(nameof(IsShowHidePasswordVisible), typeof(bool), typeof(OutlinedEntryFocusedControl), false);

        public string EntryIcon
        {
            get => (string)GetValue(EntryIconProperty);
            set => SetValue(EntryIconProperty, value);
        }

        public Thickness EntryMargin
        {
            get => (Thickness)GetValue(EntryMarginProperty);
            set => SetValue(EntryMarginProperty, value);
        }

        public Thickness PlaceholderMargin
        {
            get => (Thickness)GetValue(PlaceholderMarginProperty);
            set => SetValue(PlaceholderMarginProperty, value);
        }

        public bool IsPasswordEntry
        {
            get => (bool)GetValue(IsPasswordEntryProperty);
            set => SetValue(IsPasswordEntryProperty, value);
        }

        public bool IsShowHidePasswordVisible
        {
            get => (bool)GetValue(IsShowHidePasswordVisibleProperty);
            set => SetValue(IsShowHidePasswordVisibleProperty, value);
        }
    }
}

using Prism.Mvvm;
using Xamarin.Forms;

namespace TRM.Models
{
    /// <summary>
    /// Menu entry whose colours follow its selection state.
    /// </summary>
    public class FlyoutPageItem : BindableBase
    {
        /// <summary>
        /// Backing field for IsSelected, kept private so that changes go through the setter and
        /// raise notifications.
        /// </summary>
        bool _IsSelected;

        /// <summary>
        /// Gets or sets the title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the automation id
        /// </summary>
        public string AutomationId { get; set; }

        /// <summary>
        /// Gets or sets the icon source
        /// </summary>
        public string IconSource { get; set; }

        /// <summary>
        /// Gets the font family
        /// </summary>
        public string FontFamily { get { return "TrweIcon"; } }

        /// <summary>
        /// Gets the text color
        /// </summary>
        public Color TextColor => IsSelected ? (Color)Application.Current.Resources["PrimaryColor"] : (Color)Application.Current.Resources["SecondryColor"];

        /// <summary>
        /// Gets the background color
        /// </summary>
        public Color StkBackgroundColor => IsSelected ? (Color)Application.Current.Resources["BoxViewShadowColor"]: Color.Transparent;

        /// <summary>
        /// Gets or sets the page name
        /// </summary>
        public string PageName { get; set; }

        /// <summary>
        /// Gets or sets the id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the page is selected
        /// </summary>
        public bool IsSelected
        {
            // TextColor and StkBackgroundColor are computed from this value and have no setters of
            // their own.
            get => _IsSelected;
            set
            {
                // The guard skips all three notifications when the value is unchanged, so
                // reselecting an item does not trigger a redraw.
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                    // The colour properties are computed, so they must be raised here by hand or
                    // bound views keep the old colours.
                    RaisePropertyChanged(nameof(TextColor));
                    RaisePropertyChanged(nameof(StkBackgroundColor));
                }
            }
        }
    }
}

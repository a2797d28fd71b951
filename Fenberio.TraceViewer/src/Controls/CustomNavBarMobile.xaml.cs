/*
 * Builds a mobile navigation bar view whose title, button text and button visibility flags are
 * bindable properties, so a page can set them in XAML or bind them to a view model. The
 * constructor loads the compiled XAML part of this partial class, which creates the named child
 * buttons. Taps on those buttons reach the private handlers here, and six of the seven re-raise a
 * public event. A hosting page therefore subscribes to this control's events instead of reaching
 * into its child elements.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenberio.TraceViewer.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNavBarMobile : ContentView
    {

        /// <summary>
        /// Each property uses OneWay as its default binding mode, so a binding pushes values from
        /// the source into the bar and values set on the bar are not written back.
        /// </summary>
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(CustomNavBarMobile), null, BindingMode.OneWay);

        /// <summary>
        /// The boolean flags live in the bindable property store. The CLR wrappers below only call
        /// GetValue and SetValue, and a binding calls SetValue directly, so any logic added to a
        /// wrapper setter would not run for bound values.
        /// </summary>
        public static readonly BindableProperty IsSearchVisibleProperty =
            BindableProperty.Create("IsSearchVisible", typeof(bool), typeof(CustomNavBarMobile), null, BindingMode.OneWay);

        public static readonly BindableProperty IsDownloadVisibleProperty =
          BindableProperty.Create("IsDownloadVisible", typeof(bool), typeof(CustomNavBarMobile), null, BindingMode.OneWay);
        public static readonly BindableProperty IsBackVisibleProperty =
          BindableProperty.Create("IsBackVisible", typeof(bool), typeof(CustomNavBarMobile), null, BindingMode.OneWay);
        public static readonly BindableProperty IsThreeDotsVisibleProperty =
         BindableProperty.Create("IsThreeDotsVisible", typeof(bool), typeof(CustomNavBarMobile), null, BindingMode.OneWay);
        public static readonly BindableProperty IsHamburgerVisibleProperty =
         BindableProperty.Create("IsHamburgerVisible", typeof(bool), typeof(CustomNavBarMobile), null, BindingMode.OneWay);
        public static readonly BindableProperty IsNavBarBtnVisibleProperty =
         BindableProperty.Create("IsNavBarBtnVisible", typeof(bool), typeof(CustomNavBarMobile), null, BindingMode.OneWay);

        public static readonly BindableProperty IsWifiVisibleProperty =
         BindableProperty.Create("IsWifiVisible", typeof(bool), typeof(CustomNavBarMobile), null, BindingMode.OneWay);
        public static readonly BindableProperty NavBarBtnTextProperty =
         BindableProperty.Create("NavBarBtnText", typeof(string), typeof(CustomNavBarMobile), null, BindingMode.OneWay);

        /// <summary>
        /// InitializeComponent creates the named child elements, such as MobileBackBtn and
        /// DownloadBtn, that the handlers below pass to subscribers as the sender.
        /// </summary>
        public CustomNavBarMobile()
        {
            InitializeComponent();
        }

        public bool IsSearchVisible
        {
            get
            {
                return (bool)GetValue(IsSearchVisibleProperty);
            }
            set
            {
                SetValue(IsSearchVisibleProperty, value);
            }
        }
        public bool IsDownloadVisible
        {
            get
            {
                return (bool)GetValue(IsDownloadVisibleProperty);
            }
            set
            {
                SetValue(IsDownloadVisibleProperty, value);
            }
        }
        public bool IsBackVisible
        {
            get
            {
                return (bool)GetValue(IsBackVisibleProperty);
            }
            set
            {
                SetValue(IsBackVisibleProperty, value);
            }
        }
        public bool IsThreeDotsVisible
        {
            get
            {
                return (bool)GetValue(IsThreeDotsVisibleProperty);
            }
            set
            {
                SetValue(IsThreeDotsVisibleProperty, value);
            }
        }
        public bool IsHamburgerVisible
        {
            get
            {
                return (bool)GetValue(IsHamburgerVisibleProperty);
            }
            set
            {
                SetValue(IsHamburgerVisibleProperty, value);
            }
        }
        public bool IsNavBarBtnVisible
        {
            get
            {
                return (bool)GetValue(IsNavBarBtnVisibleProperty);
            }
            set
            {
                SetValue(IsNavBarBtnVisibleProperty, value);
            }
        }
        public bool IsWifiVisible
        {
            get
            {
                return (bool)GetValue(IsWifiVisibleProperty);
            }
            set
            {
                SetValue(IsWifiVisibleProperty, value);
            }
        }

        /// <summary>
        /// All events are raised with ?.Invoke, so a tap with no subscribers does nothing instead
        /// of throwing.
        /// </summary>
        public event EventHandler HamburgerTapped;

        public event EventHandler ThreeDotsTapped;

        public event EventHandler NavBarBtnTapped;

        public event EventHandler SearchTapped;

        public event EventHandler BackTapped;
        public event EventHandler DownloadTapped;

        /// <summary>
        /// Unlike the other handlers, this one forwards the incoming sender unchanged, so
        /// subscribers get whichever element raised the tap.
        /// </summary>
        void ButtonTapped(object sender, EventArgs e)
        {
            NavBarBtnTapped?.Invoke(sender, e);
        }
        private void ButtonWifi(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// The sender is replaced by the MobileBackBtn field, so subscribers always receive that
        /// element no matter what object raised the underlying event. The download, hamburger,
        /// three-dots and search handlers follow the same pattern with their own fields.
        /// </summary>
        void ButtonBackTapped(object sender, EventArgs e)
        {
            BackTapped?.Invoke(MobileBackBtn, e);
        }
        void ButtonDownloadTapped(object sender, EventArgs e)
        {
            DownloadTapped?.Invoke(DownloadBtn, e);
        }

        private void ButtonHamburgerTapped(object sender, EventArgs e)
        {
            HamburgerTapped?.Invoke(HamburgerBtn, e);
        }
        private void ButtonThreeDots(object sender, EventArgs e)
        {
            ThreeDotsTapped?.Invoke(ThreeDotsBtn, e);
        }
        private void ButtonSearch(object sender, EventArgs e)
        {
            SearchTapped?.Invoke(SearchBtn, e);
        }
        /// <summary>
        /// The cast returns null while Title has never been set, because the property's default
        /// value is null. Consumers that format the title should allow for that.
        /// </summary>
        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// As with Title, this returns null until a value is set or bound, because the default
        /// given at registration is null.
        /// </summary>
        public string NavBarBtnText
        {
            get
            {
                return (string)GetValue(NavBarBtnTextProperty);
            }
            set
            {
                SetValue(NavBarBtnTextProperty, value);
            }
        }
    }
}

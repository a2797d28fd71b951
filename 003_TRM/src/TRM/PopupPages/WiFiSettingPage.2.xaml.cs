using Fenberio.TraceViewer.CustomRenderer;
using Prism.Mvvm;
using Prism.Unity;
using Rg.Plugins.Popup.Pages;
using TRM.Controls;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms.Xaml;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WiFiSettingPage : PopUpBase
    {
        /// <summary>
        /// Parameterless so Prism's view model locator can build the page and autowire its view
        /// model.
        /// </summary>
        public WiFiSettingPage() : base()
        {
            // Loads the XAML holding both layouts; OnPlatform decides which one shows.
            InitializeComponent();
        }
    }
}

using Prism.Navigation;
using Rg.Plugins.Popup.Pages;
using TRM.Models;
using TRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Common.Enums;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WalkthroughPageMobile : PopupPage
    {
    }
}

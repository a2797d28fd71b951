using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;


using TRM.Servers;
using TRM.Servers.DataBinding;
using TRM.Databases.Tables;
using TRM.Languages;




namespace TRM.PopupPages
{
        [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class FilesPage : PopupPage
    {
    }
}

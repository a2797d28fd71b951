using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Renci.SshNet;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup;
using Common.Logging;
using Renci.SshNet.Sftp;
using TRM.Implemantation;
using Fenberio.TraceViewer;

namespace TRM.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RemoteFilesPage : PopupPage
    {
    }
}

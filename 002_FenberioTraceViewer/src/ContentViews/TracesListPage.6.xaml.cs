using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenberio.ApplicationBase.Forms;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Helpers.Extensions;
using Fenberio.TraceViewer.Helpers.Models;

namespace Fenberio.TraceViewer.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TracesListPage : ContentView
    {
    }
}

using Fenberio.TraceViewer.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenberio.TraceViewer.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TracesListPage : ContentView
    {
        /// <summary>
        /// Hides the base property with a typed view; null whenever the context isn't a
        /// TracesListPageViewModel.
        /// </summary>
        public new TracesListPageViewModel BindingContext => base.BindingContext as TracesListPageViewModel;
    }
}

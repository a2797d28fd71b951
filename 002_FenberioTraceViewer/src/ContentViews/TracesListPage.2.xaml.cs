using Fenberio.TraceViewer.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenberio.TraceViewer.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TracesListPage : ContentView
    {
        TracesListPageViewModel _viewModel = null;

        /// <summary>
        /// View model is supplied by the caller; this view neither creates nor resolves its own.
        /// </summary>
        public TracesListPage(TracesListPageViewModel viewModel)
        {
            _viewModel = viewModel;
            // BindingContext is set before InitializeComponent, so XAML bindings resolve against
            // the view model as they are created.
            BindingContext = _viewModel;

            InitializeComponent();
        }
    }
}

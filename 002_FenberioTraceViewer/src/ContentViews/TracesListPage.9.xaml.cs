using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenberio.TraceViewer.ContentViews {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TracesListPage : ContentView {
        public TracesListPage() {
            // Builds the XAML row; named checkboxes are null until this runs.
            InitializeComponent();
        }
    }
}

using Fenberio.TraceViewer.ViewModels;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenberio.TraceViewer.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TracesListPage : ContentView
    {
        /// <summary>
        /// The three properties use the default binding mode, so a selection made inside this view
        /// reaches a bound view model only if that binding asks for TwoWay itself. No default value
        /// is given, so each property starts as null.
        /// </summary>
        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create(
            propertyName: nameof(SelectedSegment),
            returnType: typeof(Trace.ISegment),
            declaringType: typeof(TracesListPage)
        );
        public static readonly BindableProperty TraceItemsSourceProperty = BindableProperty.Create(
            propertyName: nameof(TraceItemsSource),
            returnType: typeof(IEnumerable<TraceViewModel>),
            declaringType: typeof(TracesListPage)
        );
        public static readonly BindableProperty GroupItemsSourceProperty = BindableProperty.Create(
            propertyName: nameof(GroupItemsSource),
            returnType: typeof(IEnumerable<Trace.IGroup>),
            declaringType: typeof(TracesListPage)
        );

        public Trace.ISegment SelectedSegment
        {
            // The cast passes null through, so callers must allow for no segment being selected.
            get => (Trace.ISegment)this.GetValue(SelectedSegmentProperty);
            set => this.SetValue(SelectedSegmentProperty, value);
        }
        public IEnumerable<TraceViewModel> TraceItemsSource
        {
            get => (IEnumerable<TraceViewModel>)this.GetValue(TraceItemsSourceProperty);
            set => this.SetValue(TraceItemsSourceProperty, value);
        }
        public IEnumerable<Trace.IGroup> GroupItemsSource
        {
            get => (IEnumerable<Trace.IGroup>)this.GetValue(GroupItemsSourceProperty);
            set => this.SetValue(GroupItemsSourceProperty, value);
        }

        /// <summary>
        /// The XAML is compiled, so InitializeComponent builds the visual tree before any bound
        /// value is applied.
        /// </summary>
        public TracesListPage()
        {
            InitializeComponent();
        }
    }
}

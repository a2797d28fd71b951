using System;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenberio.TraceViewer.PopupPages
{
    /// <summary>
    /// Shows TraceManager.Current.InfoTrace; the time entry is handed to the view model.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraceInfoPage : PopupPage
    {
        public TraceInfoPage()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Closed: panning the graph moves the view again, not this trace (GestureContainer).
            TraceManager.Current.InfoTrace = null;
        }

        private void TimeEntryFocused(object sender, FocusEventArgs e)
        {
            (BindingContext as TraceInfoPageViewModel)?.TimeFocused();
        }

        private void TimeEntryUnfocused(object sender, FocusEventArgs e)
        {
            (BindingContext as TraceInfoPageViewModel)?.TimeUnfocused();
        }

        private void TimeEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            (BindingContext as TraceInfoPageViewModel)?.OnTimeTextChanging(e.OldTextValue, e.NewTextValue);
        }
    }
}

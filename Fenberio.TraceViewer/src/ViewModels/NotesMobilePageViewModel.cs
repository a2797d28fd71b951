/*
 * Edits the notes of one trace in a popup page. Prism calls Initialize with a NotesPageInfo
 * parameter, which supplies the trace and copies its current notes into TraceNotes for editing.
 * The trace changes only when SaveNotesAsync writes the notes back, publishes an Update
 * TraceChangedEvent so other views refresh, and closes the popup.
 */
using Fenberio.TraceViewer.Events;
using Fenberio.TraceViewer.Models;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;

namespace Fenberio.TraceViewer.ViewModels
{
    public class NotesMobilePageViewModel : BindableBase, Prism.Navigation.IInitialize
    {
        private readonly IEventAggregator _EventAggregator;

        private TdrTrace _Trace;
        public TdrTrace Trace
        {
            get { return _Trace; }
            set
            {
                _Trace = value;
                RaisePropertyChanged(nameof(Trace));
            }
        }

        private string _TraceNotes;
        public string TraceNotes
        {
            get { return _TraceNotes; }
            set
            {
                _TraceNotes = value;
                RaisePropertyChanged(nameof(TraceNotes));
            }
        }

        public NotesMobilePageViewModel(IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;
        }

        public async Task SaveNotesAsync()
        {
            // The notes go to the inner Trace object, while the published event data carries the
            // outer TdrTrace wrapper.
            Trace.Trace.Notes = TraceNotes;
            var data = new TraceChangedEventData { Trace = Trace, Operation = TraceChangedEventData.TraceOperation.Update };
            _EventAggregator.GetEvent<TraceChangedEvent>().Publish(data);

            await GoBackAsync();
        }

        public async Task GoBackAsync()
        {
            // Pops only when a popup is open, so calling this with an empty stack does nothing.
            if(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation);
            }
        }

        public void Initialize(Prism.Navigation.INavigationParameters parameters)
        {
            var notesPageInfo = parameters.GetValue<NotesPageInfo>("NotesPageInfo");
            Trace = notesPageInfo.Trace;
            TraceNotes = Trace.Trace.Notes;
        }
    }
}

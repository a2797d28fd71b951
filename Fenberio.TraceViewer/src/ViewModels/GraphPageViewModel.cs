/*
 * Holds graph display state and turns trace-related events into a redraw request for the graph
 * view. The constructor sets an identity transform (no translation, unit scale) and subscribes
 * four handlers that run on the UI thread. Each handler sets NeedsRedraw and raises its change so
 * the view can repaint, and trace selection also records the selected trace. UpdateViews
 * republishes a TraceChangedEvent, which reaches this instance's own handler as well as other
 * subscribers.
 */
using Fenberio.TraceViewer.Events;
using Prism.Events;
using Prism.Mvvm;
using System;
using Xamarin.Forms;

namespace Fenberio.TraceViewer.ViewModels
{
    public class GraphPageViewModel : BindableBase
    {
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// These auto-properties raise no change notification, so bindings only see a new value
        /// when they read it afresh.
        /// </summary>
        public bool FullGraphVisibility { get; set; } = true;

        public bool GraphVisibility { get; set; } = true;

        /// <summary>
        /// Handlers set this to true but nothing in this class clears it; clearing it after drawing
        /// is left to whoever consumes it.
        /// </summary>
        public bool NeedsRedraw { get; set; }

        private string _displayPollMS;
        public string DisplayPollMS
        {
            get { return _displayPollMS; }
            set
            {
                SetProperty(ref _displayPollMS, value);
            }
        }

        private string _readPollMS;
        public string ReadPollMS
        {
            get { return _readPollMS; }
            set
            {
                SetProperty(ref _readPollMS, value);
            }
        }

        private Models.TdrTrace _SelectedTrace;
        public Models.TdrTrace SelectedTrace
        {
            get { return _SelectedTrace; }
            set
            {
                SetProperty(ref _SelectedTrace, value);
            }
        }

        private Models.TdrTrace _InfoTrace;
        public Models.TdrTrace InfoTrace
        {
            get { return _InfoTrace; }
            set
            {
                SetProperty(ref _InfoTrace, value);
            }
        }

        public GraphPageViewModel(IEventAggregator eventAggregator)
        {

            _EventAggregator = eventAggregator;

            TranslationTime = 0.0;
            TranslationDb = 0.0;
            ScaleTime = 1.0;
            ScaleDb = 1.0;
            // keepSubscriberReferenceAlive is true, so the aggregator holds strong references and
            // this view model stays subscribed until it is unsubscribed explicitly.
            _EventAggregator.GetEvent<TraceChangedEvent>().Subscribe(TraceChanged, ThreadOption.UIThread, true);
            _EventAggregator.GetEvent<TraceManagerChangedEvent>().Subscribe(TraceManagerChanged, ThreadOption.UIThread, true);
            _EventAggregator.GetEvent<TraceSelectedEvent>().Subscribe(TraceSelected, ThreadOption.UIThread, true);
            _EventAggregator.GetEvent<UnitsChangedEvent>().Subscribe(UnitsChanged, ThreadOption.UIThread, true);
        }

        public double TranslationTime { get; set; }
        public double TranslationDb { get; set; }
        public double ScaleTime { get; set; }
        public double ScaleDb { get; set; }


        public void UpdateViews(TraceChangedEventData traceChangedData)
        {
            _EventAggregator.GetEvent<TraceChangedEvent>().Publish(traceChangedData);
        }

        private void TraceChanged( TraceChangedEventData data )
        {
            NeedsRedraw = true;
            RaisePropertyChanged(nameof(NeedsRedraw));
        }

        private void TraceManagerChanged(TraceManagerChangedEventData data)
        {
            NeedsRedraw = true;
            RaisePropertyChanged(nameof(NeedsRedraw));
        }

        private void TraceSelected(TraceSelectedEventData data)
        {
            // SelectedTrace goes through SetProperty, so it notifies only when the trace actually
            // differs, whereas NeedsRedraw is raised every time.
            SelectedTrace = data.Trace;
            NeedsRedraw = true;
            RaisePropertyChanged(nameof(NeedsRedraw));
        }
        private void UnitsChanged(UnitsChangedEventData data)
        {
            NeedsRedraw = true;
            RaisePropertyChanged(nameof(NeedsRedraw));
        }
    }
}

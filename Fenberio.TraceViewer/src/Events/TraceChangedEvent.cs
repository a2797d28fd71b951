/*
 * Prism pub-sub event announcing a change to one TdrTrace; the payload pairs the trace with an
 * operation kind, which is Noop when left unset.
 */
using Fenberio.TraceViewer.Models;

using Prism.Events;


namespace Fenberio.TraceViewer.Events
{
    public class TraceChangedEvent : PubSubEvent<TraceChangedEventData>
    {
    }

    public class TraceChangedEventData
    {
        public enum TraceOperation
        {
            Noop,
            Update,
            Add,
            Delete,
            Adjusted
        }

        public TdrTrace Trace { set; get; }

        public TraceOperation Operation { set; get; }
    }
}

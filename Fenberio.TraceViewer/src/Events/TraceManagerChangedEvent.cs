using Fenberio.TraceViewer.Models;

using Prism.Events;

namespace Fenberio.TraceViewer.Events
{
    /// <summary>
    /// Sent when traces are added to or removed from TraceManager; Trace is the one changed, or
    /// null.
    /// </summary>
    public class TraceManagerChangedEvent : PubSubEvent<TraceManagerChangedEventData>
    {
    }

    public class TraceManagerChangedEventData : TraceInfoEventData
    {
    }
}

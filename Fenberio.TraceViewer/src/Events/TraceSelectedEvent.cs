using Fenberio.TraceViewer.Models;

using Prism.Events;

namespace Fenberio.TraceViewer.Events
{
    /// <summary>
    /// Sent when a trace becomes the selected one, to keep the list and the graph in step.
    /// </summary>
    public class TraceSelectedEvent : PubSubEvent<TraceSelectedEventData>
    {
    }

    public class TraceSelectedEventData : TraceInfoEventData
    {
    }
}

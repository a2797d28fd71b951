/*
 * Prism pub-sub event whose payload reports whether traces are currently loading.
 */
using Prism.Events;

namespace Fenberio.TraceViewer.Events
{
    public class TraceLoadingEvent : PubSubEvent<TraceLoadingEventData>
    {
    }

    public class TraceLoadingEventData
    {
        public bool IsLoading { get; set; }
    }
}

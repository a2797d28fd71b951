/*
 * Prism pub-sub event with no payload, signalling a change in trace list expansion.
 */
using Prism.Events;

namespace Fenberio.TraceViewer.Events
{
    public class TraceListExpansionChangedEvent : PubSubEvent
    {
    }
}

/*
 * Prism pub/sub event whose payload holds two booleans, Enable and FromCallout, for subscribers.
 */
using Prism.Events;

namespace TRM.Events
{
    public class CalloutEnableEventData
    {
        public bool Enable { get; set; }

        public bool FromCallout { get; set; }
    }

    public class CalloutEnableEvent : PubSubEvent<CalloutEnableEventData>
    { }
}

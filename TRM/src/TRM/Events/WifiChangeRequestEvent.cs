/*
 * Prism pub/sub event whose payload carries a single IsConnected flag to subscribers.
 */
using Prism.Events;

namespace TRM.Events
{
    public class WifiChangeRequestEventData
    {
        public bool IsConnected { get; set; }
    }

    public class WifiChangeRequestEvent : PubSubEvent<WifiChangeRequestEventData> { }

}

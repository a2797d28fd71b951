/*
 * Prism pub/sub event whose payload is a single Visibility flag for subscribers.
 */
using Prism.Events;

namespace TRM.Events
{
    public class MainPageVisibilityEventData
    {
        public bool Visibility { get; set; }
    }

    public class MainPageVisibilityEvent : PubSubEvent<MainPageVisibilityEventData>
    { }
}

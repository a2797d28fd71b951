/*
 * Prism pub/sub event whose payload holds one ShowSuccessfulToast flag for subscribers.
 */
using Prism.Events;

namespace TRM.Events
{
    public class ToastShowEventData
    {
        public bool ShowSuccessfulToast { get; set; }
    }

    public class ToastShowEvent : PubSubEvent<ToastShowEventData> { }
}

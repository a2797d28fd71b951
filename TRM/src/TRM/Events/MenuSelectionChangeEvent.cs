/*
 * Prism pub/sub event whose payload carries one integer MenuId to subscribers.
 */
using Prism.Events;

namespace TRM.Events
{
    public class MenuSelectionChangeEventData
    {
        public int MenuId { get; set; }
    }

    public class MenuSelectionChangeEvent : PubSubEvent<MenuSelectionChangeEventData> { }
}

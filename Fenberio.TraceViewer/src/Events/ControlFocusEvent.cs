/*
 * Prism pub-sub event carrying one flag that reports a control's focus status.
 */
using Prism.Events;

namespace Fenberio.TraceViewer.Events
{
    public class ControlFocusEvent : PubSubEvent<ControlFocusEventData>
    {
    }

    public class ControlFocusEventData
    {
        public bool FocusStatus { get; set; }
    }
}

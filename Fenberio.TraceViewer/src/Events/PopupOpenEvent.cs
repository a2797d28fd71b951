/*
 * Prism pub-sub event for opening a popup; its payload flags whether the select-all and info-trace
 * options show.
 */
using Prism.Events;

namespace Fenberio.TraceViewer.Events
{
    public class PopupOpenEvent : PubSubEvent<PopupOpenEventData>
    {
    }

    public class PopupOpenEventData
    {
        public bool ShowSelectAll { get; set; }
        public bool ShowInfoTrace { get; set; }
    }
}

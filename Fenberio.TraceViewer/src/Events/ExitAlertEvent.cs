/*
 * Prism pub-sub event whose payload says whether an exit alert should show.
 */
using Prism.Events;

namespace Fenberio.TraceViewer.Events
{
    public class ExitAlertEvent : PubSubEvent<ExitAlertEventData>
    {
    }

    public class ExitAlertEventData
    {
        public bool ShowAlert { get; set; }
    }
}

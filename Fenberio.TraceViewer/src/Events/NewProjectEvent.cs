/*
 * Prism pub-sub event whose payload flags whether the project should be reset.
 */
using Prism.Events;

namespace Fenberio.TraceViewer.Events
{
    public class NewProjectEvent : PubSubEvent<NewProjectEventData>
    {
    }

    public class NewProjectEventData
    {
        public bool ResetProject { get; set; }
    }
}

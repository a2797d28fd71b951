using Prism.Events;

namespace Fenberio.TraceViewer.Events
{
    /// <summary>
    /// Asks for the project Vp to become NewVp, given in the current TraceManager.VpUnit.
    /// </summary>
    public class VpChangeRequestEvent : PubSubEvent<VpChangeRequestEventData>
    {
    }

    public class VpChangeRequestEventData
    {
        public double? NewVp { get; set; }
        public bool PromptIfSame { get; set; }
    }
}

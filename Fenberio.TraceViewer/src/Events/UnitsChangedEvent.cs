using Prism.Events;

namespace Fenberio.TraceViewer.Events
{
    /// <summary>
    /// Sent when the display units (ns, m, ft) change; receivers read TraceManager.Units.
    /// </summary>
    public class UnitsChangedEvent : PubSubEvent<UnitsChangedEventData>
    {
    }

    public class UnitsChangedEventData
    {
    }
}

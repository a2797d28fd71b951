/*
 * Payload carrying a single TdrTrace and nothing else.
 */
namespace Fenberio.TraceViewer.Models
{
    public class TraceInfoEventData
    {
        public TdrTrace Trace { set; get; }
    }
}

/*
 * Payload pairing a TraceEvent with the operation applied to it; Operation is Noop when left
 * unset.
 */
namespace Fenberio.TraceViewer.Models
{
    public class TraceEventChangedEventData
	{
        public enum TraceEventOperation
        { 
            Noop,
            Update,
            Add,
            Delete
        }

        public TraceEvent Event { get; set; }

        public TraceEventOperation Operation { set; get; }
    }
}

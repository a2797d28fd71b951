/*
 * Holder for a trace carried as a JSON text string.
 */
namespace Fenberio.TraceViewer.Models
{
	public class TraceFileInfo
    {        
        public string TraceJson { get; set; }
    }
}

/*
 * Simple record pairing a numeric Id with a message string.
 */
namespace Fenberio.TraceViewer.Models
{
    public class WalkthroughData
    {
        public int Id { set; get; }
        public string Message { set; get; }
    }
}

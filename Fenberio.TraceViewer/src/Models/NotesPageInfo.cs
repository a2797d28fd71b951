namespace Fenberio.TraceViewer.Models
{
    /// <summary>
    /// Navigation parameter "NotesPageInfo": the trace whose notes are edited.
    /// </summary>
    public class NotesPageInfo : TraceInfoEventData
    {
    }
}

/*
 * Every flag defaults to false, so a new instance offers no choice until the caller sets each one
 * it wants shown; the flags are independent of one another.
 */
namespace Fenberio.TraceViewer.Models
{
    /// <summary>
    /// Which choices the CustomFilterPage sheet offers.
    /// </summary>
    public class CustomFilterInfo
    {
        public bool IsOpenable { get; set; }
        public bool IsRenamable { get; set; }
        public bool IsSharable { get; set; }
        public bool IsDeletable { get; set; }
        public bool IsSortableDate { get; set; }
        public bool IsSortableName { get; set; }
        public bool IsExportable { get; set; }
        public bool IsBrowsable { get; set; }
        public bool IsOpenableExistingProject { get; set; }
        public bool IsOpenableNewProject { get; set; }
        public bool IsDimensionable { get; set; }
    }
}

namespace TRM.Models
{
    /// <summary>
    /// Pairs a project file path with its JSON content.
    /// </summary>
    public class ProjectFileInfo
    {
        public ProjectFileInfo()
        { }

        public string Path { get; set; }

        public string Json { get; set; }
    }
}

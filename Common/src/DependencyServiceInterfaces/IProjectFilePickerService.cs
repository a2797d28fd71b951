/*
 * Platform file access for project JSON, with saving, opening, saving to documents and the last
 * picked path as a string.
 */
using System.Threading.Tasks;

namespace Common.DependencyServiceInterfaces
{
    public interface IProjectFilePickerService
    {
        Task<string> Save(string filePath, string projectJson);
        Task<string> Open(string filePath);
        string GetLastPickedPath();
        Task<string> SaveToDocument(string fileName, string fileJson);
    }
}

/*
 * Platform file access for trace JSON: picked saves and opens, the last picked path, opening a
 * folder, writing text, moving a file and clearing temp files.
 */
using System.Threading.Tasks;

namespace Common.DependencyServiceInterfaces
{
    public interface ITraceFilePickerService
    {
        Task<string> Save(string filePath, string traceJson);
        Task<string> Open(string filePath);
        string GetLastPickedPath();
        void OpenFolder(string folderPath);
        Task<string> WriteText(string fileJson, string fileName);
        Task<string> MoveFile();
        Task<bool> DeleteTempFiles();
    }
}

/*
 * Declares a contract for listing file entries, reading a file's text asynchronously by full path,
 * and deleting, renaming or saving text.
 */
using System.Collections.Generic;

namespace TRM.Interfaces
{
    public interface IFileService
    {
        List<Fenberio.TraceViewer.Models.FileInfoModel> GetFileList();
        System.Threading.Tasks.Task<string> GetJson(string fullPath);
        bool DeleteFile(string path);
        bool RenameFile(string oldPath, string newPath);
        bool SaveToDownloads(string txt);
    }
}

/*
 * Android file service resolved through the Xamarin.Forms DependencyService. It lists every file
 * under the TRWe folder of the app storage directory, reads a file back as text, deletes or
 * renames files, and writes log text to a new file in the public Downloads folder. Listing works
 * through one shared list: GetFileList clears it and SearchFiles fills it recursively, so callers
 * get the same instance each time, and the next call refills it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Java.IO;
using Fenberio.TraceViewer.Models;
using TRM.Droid.Util;
using TRM.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(TRM.Droid.Services.FileService))]
namespace TRM.Droid.Services
{
    public class FileService : IFileService
    {
        /// <summary>
        /// Shared between GetFileList and SearchFiles; callers receive this same instance, not a
        /// copy.
        /// </summary>
        private readonly List<FileInfoModel> list = new List<FileInfoModel>();


        public List<FileInfoModel> GetFileList()
        {
            // SearchFiles only appends, so clearing first keeps entries from an earlier listing
            // from piling up.
            list.Clear();

            var rootPath = Path.Combine(AndroidUtil.GetInternalStorageDirectoryPath(global::Android.App.Application.Context), "TRWe");

            var rootDirectory = new Java.IO.File(rootPath);

            // If the TRWe folder is missing, ListFiles yields null and the list stays empty.
            SearchFiles(rootDirectory);

            return list;
        }

        public async Task<string> GetJson(string fullPath)
        {
            using FileStream fs = new FileStream(fullPath, FileMode.Open);

            // The whole file is read into one buffer sized from the stream length, then decoded
            // with the platform default encoding.
            byte[] bts = new byte[fs.Length];

            fs.Read(bts, 0, bts.Length);

            fs.Close();

            var traceJson = Encoding.Default.GetString(bts);

            fs.Close();

            await Task.Delay(1);

            return traceJson;
        }

        public void SearchFiles(Java.IO.File dir)
        {

            Java.IO.File[] files = dir.ListFiles();

            // ListFiles gives null for a path that is not a readable directory, and such a path is
            // skipped.
            if (files != null)
            {
                for (int aCounter = 0; aCounter < files.Length; aCounter++)
                {
                    // Directories are walked depth first. Each file's size is stored in whole
                    // kilobytes by integer division, so 3000 bytes becomes 2, and anything under
                    // 1024 bytes becomes 0.
                    if (files[aCounter].IsDirectory)
                        SearchFiles(files[aCounter]);
                    else
                        list.Add(new FileInfoModel { Name = files[aCounter].Name, FullPath = files[aCounter].Path, Size = files[aCounter].Length() / 1024, CreatedDate = System.IO.File.GetLastWriteTime(files[aCounter].Path) });
                }
            }
            
        }

        public bool DeleteFile(string path)
        {
            Java.IO.File fil = new Java.IO.File(path);

            return fil.Delete();
        }

        public bool RenameFile(string oldPath, string newPath)
        {
            Java.IO.File oldFile, newFile;

            oldFile = new Java.IO.File(oldPath);

            // The result of RenameTo is not used; success is judged by whether a file now exists
            // at newPath.
            oldFile.RenameTo(new Java.IO.File(newPath));

            newFile = new Java.IO.File(newPath);

            return newFile.Exists();
        }

        public bool SaveToDownloads(string txt)
        {
            string downloadsPath = AndroidUtil.GetDownloadsPath();

            if(!System.IO.Directory.Exists(downloadsPath))
            {
                System.IO.Directory.CreateDirectory(downloadsPath);
            }

            // The name carries a timestamp, and GetNextFileName adds a counter if that name is
            // already taken.
            Java.IO.File file = AndroidUtil.GetNextFileName(downloadsPath, "log_" + System.DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") + ".log");
            file.CreateNewFile();
            file.Mkdir();
            Java.IO.FileWriter writer = new Java.IO.FileWriter(file);
            // Closing in finally releases the writer even when writing fails.
            try
            {
                writer.Write(txt);
                writer.Flush();
            }
            finally
            {
                writer.Close();
            }

            return true;
        }
    }
}

/*
 * Android path helpers used by the services: one picks a free file name, one finds the folder the
 * app keeps its files in, and one finds the public Downloads folder.
 */
using System;
using System.IO;
using Android.Content;
using Android.OS;
using Java.IO;

namespace TRM.Droid.Util
{
    public static class AndroidUtil
    {
        /// <summary>
        /// Splits fName into base and extension and adds an increasing counter until no file of
        /// that name exists in path. With log.txt and log(1).txt both present, the result is
        /// log(2).txt. The file is only named, not created.
        /// </summary>
        public static Java.IO.File GetNextFileName(string path, string fName)
        {
            Java.IO.File file = new Java.IO.File(path, fName);
            string tempFileName = file.Name;
            var ext = System.IO.Path.GetExtension(tempFileName);
            var name = tempFileName.Remove(tempFileName.Length - ext.Length);
            var count = 0;
            while (file.Exists())
            {
                if (count == 0)
                {
                    tempFileName = name + "(" + ++count + ")" + ext;
                    file = new Java.IO.File(path, tempFileName);
                }
                else
                {
                    tempFileName = name + "(" + ++count + ")" + ext;
                    file = new Java.IO.File(path, tempFileName);
                }
            }

            return file;
        }

        public static string GetInternalStorageDirectoryPath(Context context)
        {
            // From Android 10 (Q) the app-specific external files directory is used; earlier
            // versions use the public Documents folder.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
            {
                return context.GetExternalFilesDir(null).AbsolutePath;
            }
            else
            {
                return global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDocuments).Path;
            }
        }

        public static string GetDownloadsPath()
        {
            string downloadsPath = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryDownloads).Path;
            return downloadsPath;
        }
    }
}

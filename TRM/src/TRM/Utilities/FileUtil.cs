/*
 * Empties the app's cache directory by deleting each file at its top level; GetFiles does not
 * recurse here, so subdirectories and their contents are left in place.
 */
using Xamarin.Essentials;

using System.IO;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Utilities;

namespace TRM.Utilities
{
    public static class FileUtil
    {
        public static void DeleteCacheFile()
        {
            var dir = FileSystem.CacheDirectory;

            foreach (var file in Directory.GetFiles(dir, "*"))
            {
                File.Delete(file);
            }
        }
        
    }
}

using System;
using System.IO;
using System.Linq;
using TRM.Interfaces;
using Xamarin.Forms;
using Xunit;
using Application = global::Android.App.Application;

namespace TRM.Tests
{
    public class FileServiceTests
    {
        /// <summary>
        /// The app's files live under TRWe in the app's external files folder: the list holds them (subfolders too,
        /// sizes in KB) and nothing outside; a rename moves a file, a delete removes it; a log saved to Downloads
        /// twice in one second gets "(1)" on the second name.
        /// </summary>
        [Fact]
        public void ListsRenamesDeletesUnderTRWeAndNumbersASecondDownload()
        {
            Phone.Start();
            var files = DependencyService.Get<IFileService>();
            var storage = Application.Context.GetExternalFilesDir(null).AbsolutePath;
            var trwe = Directory.CreateDirectory(Path.Combine(storage, "TRWe")).FullName;
            File.WriteAllBytes(Path.Combine(trwe, "feeder.tdr"), new byte[3 * 1024]);
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(trwe, "old")).FullName, "job.trw"), "{}");
            File.WriteAllText(Path.Combine(storage, "other.tdr"), "{}");

            var listed = files.GetFileList().OrderBy(f => f.Name).ToList();
            Assert.Equal(new[] { "feeder.tdr", "job.trw" }, listed.Select(f => f.Name));
            Assert.Equal(Path.Combine(trwe, "feeder.tdr"), listed[0].FullPath);
            Assert.Equal(3, listed[0].Size);

            Assert.True(files.RenameFile(listed[0].FullPath, Path.Combine(trwe, "span.tdr")));
            Assert.True(files.DeleteFile(listed[1].FullPath));
            Assert.Equal(new[] { "span.tdr" }, files.GetFileList().Select(f => f.Name));

            var downloads = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.Path, "Download");
            string stamp;
            do
            {
                if (Directory.Exists(downloads)) Directory.Delete(downloads, true);
                stamp = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");
                Assert.True(files.SaveToDownloads("first"));
                Assert.True(files.SaveToDownloads("second"));
            }
            while (DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") != stamp);
            Assert.Equal(new[] { $"log_{stamp}(1).log", $"log_{stamp}.log" }, Directory.GetFiles(downloads).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("second", File.ReadAllText(Path.Combine(downloads, $"log_{stamp}(1).log")));
        }
    }
}

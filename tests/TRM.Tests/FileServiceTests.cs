using System;
using System.IO;
using System.Linq;
using TRM.Interfaces;
using Xamarin.Forms;
using Xunit;

namespace TRM.Tests
{
    public class FileServiceTests
    {
        /// <summary>A log saved to Downloads twice in one second gets "(1)" on the second name.</summary>
        [Fact]
        public void ASecondDownloadInTheSameSecondIsNumbered()
        {
            Phone.Start();
            var files = DependencyService.Get<IFileService>();
            var downloads = Path.Combine(global::Android.OS.Environment.ExternalStorageDirectory.Path, "Download");
            string stamp;
            // Wipes the folder and repeats until both saves finish in the same second as the
            // stamp, because the expected names are built from that stamp.
            do
            {
                if (Directory.Exists(downloads)) Directory.Delete(downloads, true);
                stamp = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");
                Assert.True(files.SaveToDownloads("first"));
                Assert.True(files.SaveToDownloads("second"));
            }
            while (DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") != stamp);
            // Ordinal order puts the numbered name first, because '(' sorts before '.'.
            Assert.Equal(new[] { $"log_{stamp}(1).log", $"log_{stamp}.log" }, Directory.GetFiles(downloads).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("second", File.ReadAllText(Path.Combine(downloads, $"log_{stamp}(1).log")));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Utilities;
using Xamarin.Essentials;
using Xunit;

namespace TRM.Tests
{
    public class StartTests
    {
        /// <summary>
        /// A start on a phone used before: the shell shows MainPage, the log keeps only its 5 newest rows (then the
        /// start's own rows, the launch row last) and the cache folder is emptied.
        /// </summary>
        [Fact]
        public void LaunchShowsTheShellWithTheMainPage()
        {
            var root = Directory.CreateTempSubdirectory("trm-start-").FullName;
            Phone.Start(root: root);
            var cached = Phone.Run(() =>
            {
                for (var row = 1; row <= 8; row++)
                {
                    LogUtil.AddLog(new LogDataModel { LogTitle = "Row " + row, LogDate = DateTime.Now, Logs = new List<Logs>() });
                }
                return Path.Combine(FileSystem.CacheDirectory, "picked.tdr");
            });
            File.WriteAllText(cached, "{}");

            Phone.Start(root: root);
            Assert.IsType<Pages.ShellPageMobile>(Phone.Shell);
            Assert.IsType<Pages.MainPage>(Phone.MainPage);
            var log = Phone.Run(() => LogUtil.GetLogs()).OrderBy(l => l.LogId).ToList();
            Assert.Equal(new[] { "Row 4", "Row 5", "Row 6", "Row 7", "Row 8" }, log.Take(5).Select(l => l.LogTitle));
            Assert.DoesNotContain(log.Skip(5), l => l.LogTitle.StartsWith("Row"));
            Assert.Equal("App Launched", log.Last().Logs.Single().Value);
            Assert.False(File.Exists(cached));
            Assert.Empty(Phone.Crashes);
        }
    }
}

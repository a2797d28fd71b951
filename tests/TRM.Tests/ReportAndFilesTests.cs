/*
 * Covers sharing a project, exporting the report to PDF, and the local files page. LoadTrace skips
 * the pickers: it starts a new project and passes the trace file's JSON straight to the main view
 * model's LoadTraceCommand. Internet starts a local HttpListener and writes its address into the
 * app's GoogleUrl resource, so the app's internet check gets an answer until the listener stops.
 * Put copies files into TRWe with backdated write times, which fixes the newest-first order.
 * Results are read from recorded lists such as Share.Requests, Launcher.OpenedFiles and
 * Toast.Shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Fenberio.TraceViewer.Models;
using Common.Localizations;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.ViewModels;
using TRM.Models;
using TRM.PopupPages;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TRM.Tests.Phone;

namespace TRM.Tests
{
    public class ReportAndFilesTests
    {
        /// <summary>
        /// "+" → share: with the internet check answered, the unsaved project is written under the given name to the
        /// cache folder and handed to the share sheet; with no answer the no-internet message shows.
        /// </summary>
        [Fact]
        public void ShareProjectHandsATrwFromTheCacheToTheShareSheet()
        {
            // The listener is disposed when the test ends. It is stopped midway to cover the
            // no-answer case.
            Phone.Start();
            LoadTrace("traces/feeder.tdr");
            using var internet = Internet();

            Menu("BtnShareProject");
            // The typed name becomes the file name in the cache folder, spaces included.
            Confirm("site 4 drop");
            var trw = Path.Combine(FileSystem.CacheDirectory, "site 4 drop.trw");
            Phone.WaitFor(() => Share.Requests.LastOrDefault() is ShareFileRequest r && r.File.FullPath == trw);
            // The .trw names its trace by file name in quotes.
            Assert.Contains("\"feeder.tdr\"", File.ReadAllText(trw));

            // With the listener stopped, the check gets no answer. No name prompt follows, only
            // the alert whose title is the NoWifi text.
            internet.Stop();
            Menu("BtnShareProject");
            Phone.WaitFor(() => Title(Phone.Popups.LastOrDefault()) == AppResources.NoWifi);
        }

        /// <summary>
        /// "+" → print to PDF: the report is drawn and saved as TRWe/&lt;name&gt;.pdf; when the save fails the error
        /// alert shows (the page and the PDF service agree that null is a failure).
        /// </summary>
        [Fact]
        public void PrintToPdfWritesTheReportIntoTheAppFolderOrShowsTheError()
        {
            Phone.Start();
            LoadTrace("traces/feeder.tdr");
            var folder = Path.Combine(Phone.Activity.GetExternalFilesDir(null).AbsolutePath, "TRWe");

            Menu("BtnFilePdf");
            Confirm("site 4 report");
            // Waiting for ExportPdf to go false as well confirms that the flag is cleared after
            // the save.
            Phone.WaitFor(() => File.Exists(Path.Combine(folder, "site 4 report.pdf")) && !Phone.Main.ExportPdf);
            // A PDF file starts with the "%PDF" header.
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(folder, "site 4 report.pdf")));
            Assert.Equal("PDF Saved", global::Android.Widget.Toast.Shown.Last());

            // A file in the way of the app folder makes the export fail: the error alert shows.
            Directory.Delete(folder, true);
            // An empty file with the folder's name stops the folder from being created, so the
            // save fails.
            File.WriteAllText(folder, "");
            Menu("BtnFilePdf");
            Confirm("site 4 report");
            Phone.WaitFor(() => Title(Phone.Popups.LastOrDefault()) == AppResources.PDFPrintError);
        }

        /// <summary>
        /// Menu → local files: TRWe's files by tab, newest first, with size (KB) and date; sort by name, search and open
        /// a PDF, rename through a file's menu, then select both traces to share and delete them.
        /// </summary>
        [Fact]
        public void LocalFilesListsSortsSearchesOpensRenamesSharesAndDeletes()
        {
            Phone.Start();
            // Files are written 40, 30, 20 and 10 minutes back. feeder.tdr is newer than drop.tdr,
            // so newest-first lists feeder first.
            var trwe = Directory.CreateDirectory(Path.Combine(Phone.Activity.GetExternalFilesDir(null).AbsolutePath, "TRWe")).FullName;
            Put(trwe, "traces/drop-v2.tdr", "drop.tdr", 40);
            Put(trwe, "traces/feeder.tdr", "feeder.tdr", 30);
            Put(trwe, "report-and-files/route.trw", "route.trw", 20);
            var pdf = Put(trwe, "report-and-files/survey.pdf", "survey.pdf", 10);

            // Flyout entry 4 opens the files page.
            FlyoutMenu(4);
            var page = Phone.Popup<FilesPage>();
            var vm = (FilesPageViewModel)page.BindingContext;
            // The listing is read in the background, so the lists are compared only once IsBusy
            // has cleared.
            Phone.WaitFor(() => !vm.IsBusy);
            Assert.Equal(new[] { "feeder.tdr", "drop.tdr" }, Phone.Run(() => vm.TdrList.Select(f => f.Name).ToArray()));
            Assert.Equal("route.trw", Phone.Run(() => vm.TrwList.Single().Name));
            // Size is in KB as listed. CreatedDate must equal the write time that Put set, not the
            // file's creation time.
            Assert.Equal((1L, File.GetLastWriteTime(pdf)), Phone.Run(() => (vm.TdrList[1].Size, vm.PdfList.Single().CreatedDate)));

            Tap(Phone.Run(() => Find<Button>(page, "SortFilesBtn")));
            Choose("SortByNameAscendingStk");
            // Sorting by name ascending reverses the newest-first order of the two traces.
            Phone.WaitFor(() => vm.TdrList.Select(f => f.Name).SequenceEqual(new[] { "drop.tdr", "feeder.tdr" }));

            Tap(Phone.Run(() => Find<Button>(page, "SearchFilesBtn")));
            var search = Phone.Popup<SearchFilePage>();
            // Everything runs in one main-thread call: the text is set, the first row is tapped,
            // and the filtered items are read back. "SUR" in capitals must still match survey.pdf.
            var found = Phone.Run(() =>
            {
                search.FindByName<Entry>("SearchEntry").Text = "SUR";
                var list = search.FindByName<ListView>("SearchList");
                list.NotifyRowTapped(0, null);
                return list.ItemsSource.Cast<FileInfoModel>().Select(f => f.Name).ToArray();
            });
            Assert.Equal(new[] { "survey.pdf" }, found);
            // Opening a PDF hands its path to the launcher.
            Phone.WaitFor(() => Launcher.OpenedFiles.Any(r => r.File.FullPath == pdf));

            // Each file's option menu opens the filter sheet. Rename keeps the extension, and the
            // old file must be gone from disk.
            Phone.Run(() => vm.TapFileOption.Execute(vm.TdrList.Single(f => f.Name == "feeder.tdr")));
            Choose("RenameStk");
            Confirm("feeder north");
            Phone.WaitFor(() => vm.TdrList.Any(f => f.Name == "feeder north.tdr"));
            Assert.False(File.Exists(Path.Combine(trwe, "feeder.tdr")));

            // Sharing also runs the internet check, so a listener must answer it.
            using var internet = Internet();
            // Selecting every trace selects both files.
            Phone.Run(() => { foreach (var file in vm.TdrList) vm.TapSelectFile.Execute(file); });
            Tap(Phone.Run(() => Find<Button>(page, "ShareFilesBtn")));
            // A multiple-files request is compared by sorted names, because its order is not
            // fixed.
            Phone.WaitFor(() => Share.Requests.LastOrDefault() is ShareMultipleFilesRequest r && r.Files.Select(f => Path.GetFileName(f.FullPath)).OrderBy(n => n).SequenceEqual(new[] { "drop.tdr", "feeder north.tdr" }));
            Tap(Phone.Run(() => Find<Button>(page, "DeleteFilesBtn")));
            Confirm();
            // Delete removes only the selected traces. The project and the PDF stay in TRWe.
            Phone.WaitFor(() => vm.TdrList.Count == 0);
            Assert.Equal(new[] { "route.trw", "survey.pdf" }, Directory.GetFiles(trwe).Select(Path.GetFileName).OrderBy(n => n));
        }

        /// <summary>
        /// Copies a data file into the folder under a new name and backdates its write time by the
        /// given minutes, which sets the files' order by date.
        /// </summary>
        static string Put(string folder, string data, string name, int minutesAgo)
        {
            var path = Path.Combine(folder, name);
            File.Copy(Phone.Data(data), path);
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(-minutesAgo));
            return path;
        }

        /// <summary>Answers the internet check (the GoogleUrl resource) from a listener on 127.0.0.1 until disposed.</summary>
        static HttpListener Internet()
        {
            // FreePort supplies an unused loopback port for the listener's prefix.
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            AsyncCallback answer = null;
            // Each request gets an empty response, and the next receive is queued. After Stop,
            // EndGetContext throws, and the empty catch ends the loop.
            answer = r =>
            {
                try { var c = listener.EndGetContext(r); c.Response.Close(); listener.BeginGetContext(answer, null); }
                catch (Exception) { }
            };
            listener.BeginGetContext(answer, null);
            // Resources belong to the Forms application, so they are written on the main thread.
            Phone.Run(() => Xamarin.Forms.Application.Current.Resources["GoogleUrl"] = $"http://127.0.0.1:{port}/");
            return listener;
        }

        static void Choose(string option)
        {
            // File options and sorting both appear as a CustomFilterPage sheet. The option is
            // tapped by its x:Name.
            var filter = Phone.Popup<CustomFilterPage>();
            Tap(Phone.Run(() => filter.FindByName<View>(option)));
        }

        static void LoadTrace(string name)
        {
            Phone.Run(() =>
            {
                // A new project first, so the trace is the only one present. GraphVisibility then
                // shows that loading has finished.
                ProjectManager.NewProject();
                Phone.Main.LoadTraceCommand.Execute(new TraceFileInfo { TraceJson = File.ReadAllText(Phone.Data(name)) });
            });
            Phone.WaitFor(() => Phone.Main.GraphVisibility);
        }

        /// <summary>
        /// Null when nothing is on top or the top page is not an alert.
        /// </summary>
        static string Title(Page alert) => (alert?.BindingContext as CustomAlertPageMobileViewModel)?.Title;

        static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped so the port is
            // free for the HttpListener.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}

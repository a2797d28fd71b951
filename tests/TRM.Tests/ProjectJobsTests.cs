/*
 * Drives the jobs on the main page's "+" menu against a freshly launched app and checks what a
 * person would see: the trace list, the graph's pixels, the project title, the Vp and the notes,
 * along with the files written under the app's TRWe folder. Before launch, Start empties the
 * TraceManager and ProjectManager singletons so that traces from an earlier test in the same
 * process do not carry over. Helpers step through popups in order, waiting for each one to appear
 * before touching it. Assertions run only after the popup stack has emptied.
 */
using System.Collections;
using System.IO;
using System.Linq;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using TRM.Models;
using TRM.PopupPages;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TRM.Tests.Phone;

namespace TRM.Tests
{
    /// <summary>Issue 8, jobs 1-4 from the main page's "+" menu: add a trace, open a project, new project, save the project.</summary>
    public class ProjectJobsTests
    {
        /// <summary>A fresh start; the app's static managers, left from an earlier start in this process, are emptied first.</summary>
        static void Start() => Phone.Start(() =>
        {
            // Before the first launch in this process there is no Forms application yet, so there
            // are no leftovers to clear.
            if (Application.Current == null) return;
            // With no traces and a blank Project, every test begins from an empty, unsaved
            // project.
            TraceManager.Current.Traces.Clear();
            ProjectManager.Current.Project = new Project();
        });

        /// <summary>
        /// This is the app-specific external folder where copied traces and saved projects are
        /// expected to appear. It reads Phone.Activity, so it is valid only after Start.
        /// </summary>
        static string TRWe => Path.Combine(Phone.Activity.GetExternalFilesDir(null).AbsolutePath, "TRWe");

        /// <summary>Opens a project from the .trw tab of the files page ("+" → open project).</summary>
        static void OpenProject(string name, bool confirm)
        {
            // The "+" menu entry opens the files page. The page's listing fills after it shows, so
            // the wait below needs both the .trw tab selected and the named file listed.
            Menu("BtnFileOpenTrw");
            var files = Phone.Popup<FilesPage>();
            var vm = Phone.Run(() => (FilesPageViewModel)files.BindingContext);
            Phone.WaitFor(() => vm.IsSelectedTabTrw && vm.TrwList.Any(f => f.Name == name));
            Phone.Run(() => vm.TapCommandOpen.Execute(vm.TrwList.First(f => f.Name == name)));
            // A replace-the-project alert is expected only when something is already loaded. Tests
            // pass true after adding a trace and false on an empty project.
            if (confirm) Confirm();
            Phone.WaitFor(() => Phone.Popups.Count == 0);
        }

        /// <summary>
        /// Reads what the trace CollectionView binds to, not TraceManager itself, so it checks the
        /// list the person sees.
        /// </summary>
        static string[] Listed => Phone.Run(() => ((IEnumerable)Find<CollectionView>(Phone.MainPage, "TraceListMobileCv").ItemsSource).Cast<TdrTrace>().Select(t => t.FileName).ToArray());

        /// <summary>
        /// The project name shown in the main page's title view.
        /// </summary>
        static string Title => Phone.Run(() => Find<Label>(NavigationPage.GetTitleView(Phone.MainPage), "ProjectTitleLbl").Text);

        /// <summary>Pixels of each trace's own colour in the last paint of the main page's graph.</summary>
        static int[] GraphPixels() => Phone.Run(() =>
        {
            // LastSnapshot is the graph's most recent paint. Pixels whose red, green and blue
            // match a trace's TraceColor exactly are counted, and alpha is ignored.
            var graph = Phone.MainPage.FindByName<Fenberio.TraceViewer.Views.GraphPage>("DetailGraphMobile");
            using (var bitmap = SkiaSharp.SKBitmap.FromImage(graph.LastSnapshot))
            {
                // Counts follow the order of TraceManager.Current.Traces, so index 0 belongs to
                // the first trace. A count above zero means that trace was drawn.
                return TraceManager.Current.Traces.Select(t => t.Trace.TraceColor)
                    .Select(c => bitmap.Pixels.Count(p => p.Red == c.R && p.Green == c.G && p.Blue == c.B)).ToArray();
            }
        });

        [Fact]
        public void AddTraceFileFromFilesPageShowsItKeepsACopyAndSetsTheVp()
        {
            Start();
            // BtnFileOpenTdr opens the files page on its .tdr tab. Its browse frame then opens a
            // sheet whose "other" option starts the system picker.
            Menu("BtnFileOpenTdr");
            var files = Phone.Popup<FilesPage>();
            Assert.True(Phone.Run(() => ((FilesPageViewModel)files.BindingContext).IsSelectedTabTdr));
            Tap(Phone.Run(() => files.FindByName<View>("BrowseTdrFrame")));
            var where = Phone.Popup<CustomFilterPage>();
            // The file is queued before the tap, because the picker hands out whatever is queued
            // when it opens.
            FilePicker.Enqueue(Phone.Data("traces/feeder.tdr"));
            Tap(Phone.Run(() => where.FindByName<View>("BrowseOtherStk")));
            // Both conditions are needed: the trace must be loaded and every popup closed before
            // the list and graph are read.
            Phone.WaitFor(() => TraceManager.Current.Traces.Count == 1 && Phone.Popups.Count == 0);

            Assert.Equal(new[] { "feeder.tdr" }, Listed);
            Assert.True(GraphPixels()[0] > 0);
            // The trace is copied into TRWe with the same text as the source file.
            Assert.Equal(File.ReadAllText(Phone.Data("traces/feeder.tdr")), File.ReadAllText(Path.Combine(TRWe, "feeder.tdr")));
            // The Vp is shown as text with three decimals.
            Assert.Equal("0.700", Phone.Run(() => Phone.Main.Vp));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void TraceListAddButtonLoadsAV2Trace()
        {
            Start();
            AddThroughTraceList("traces/drop-v2.tdr");

            Assert.Equal(new[] { "drop-v2.tdr" }, Listed);
            Assert.True(GraphPixels()[0] > 0);
            // The busy indicator must have stopped once the load ends.
            Assert.False(Phone.Run(() => Find<ActivityIndicator>(Phone.MainPage).IsRunning));
            Assert.Equal("0.700", Phone.Run(() => Phone.Main.Vp));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void OpenProjectReplacesTracesNotesAndVp()
        {
            Start();
            // The project is placed in TRWe so the .trw tab lists it. The trace added first makes
            // opening ask for confirmation and lets the check show that feeder.tdr was replaced.
            Directory.CreateDirectory(TRWe);
            File.Copy(Phone.Data("project-jobs/span.trw"), Path.Combine(TRWe, "span.trw"));
            AddThroughTraceList("traces/feeder.tdr");

            OpenProject("span.trw", confirm: true);

            Assert.Equal(new[] { "span-a.tdr" }, Listed);
            Assert.True(GraphPixels()[0] > 0);
            Assert.Equal("span", Title);
            Assert.Equal("0.660", Phone.Run(() => Phone.Main.Vp));
            // All three notes come from span.trw.
            Assert.Equal(("Span survey", "North yard", "Checked"), Phone.Run(() => (Phone.Main.ProjectNotes, Phone.Main.HeaderNotes, Phone.Main.FooterNotes)));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void NewProjectClearsTracesAndNotes()
        {
            Start();
            Directory.CreateDirectory(TRWe);
            File.Copy(Phone.Data("project-jobs/span.trw"), Path.Combine(TRWe, "span.trw"));
            // Nothing is loaded yet, so opening asks nothing.
            OpenProject("span.trw", confirm: false);
            Assert.Equal("span", Title);

            // New project asks once, then empties the traces.
            Menu("BtnFileNew");
            Confirm();
            Phone.WaitFor(() => TraceManager.Current.Traces.Count == 0);

            Assert.Empty(Listed);
            Assert.True(Phone.Run(() => Phone.MainPage.FindByName<Label>("TraceEmptyStatus").IsVisible));
            Assert.Equal("New Project", Title);
            Assert.All(Phone.Run(() => new[] { Phone.Main.ProjectNotes, Phone.Main.HeaderNotes, Phone.Main.FooterNotes }), n => Assert.True(string.IsNullOrEmpty(n)));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void SaveProjectAsksANameWritesTheTrwAndItOpensAgain()
        {
            Start();
            // Picked from a file without an extension, as the picker allows: the save must still work.
            AddThroughTraceList("project-jobs/feeder");

            // Toasts shown so far are counted, so that only toasts from this save are searched.
            var toasts = global::Android.Widget.Toast.Shown.Count;
            // Save shows alerts in turn. The second one stays on top as the same page, asserted
            // with Same, and the name is typed into it.
            Menu("BtnFileSave");
            Confirm();
            var prompt = Confirm();
            Assert.Same(prompt, Phone.Popup<CustomAlertPageMobile>());
            Confirm("span");
            // ProjectFilePath is set once the .trw has been written.
            Phone.WaitFor(() => ProjectManager.Current.Project.ProjectFilePath != null);
            Assert.Contains("Saved to Files", global::Android.Widget.Toast.Shown.Skip(toasts));
            // TRWe holds only the saved project.
            Assert.Equal(new[] { "span.trw" }, Directory.GetFiles(TRWe).Select(Path.GetFileName));
            Assert.Equal("span", Title);

            // Round trip: the trace is taken before clearing, the project is reopened from disk,
            // and file name, Vp, event count and raw data must all match.
            var saved = Phone.Run(() => TraceManager.Current.Traces.Single());
            Menu("BtnFileNew");
            Confirm();
            Phone.WaitFor(() => TraceManager.Current.Traces.Count == 0);
            OpenProject("span.trw", confirm: false);
            var opened = Phone.Run(() => TraceManager.Current.Traces.Single());
            Assert.Equal((saved.FileName, saved.Cable.Vp, saved.Trace.Events.Count()), (opened.FileName, opened.Cable.Vp, opened.Trace.Events.Count()));
            Assert.Equal(saved.Trace.Data, opened.Trace.Data);
            Assert.Equal(("span", "0.700"), (Title, Phone.Run(() => Phone.Main.Vp)));
            Assert.Empty(Phone.Crashes);
        }
    }
}

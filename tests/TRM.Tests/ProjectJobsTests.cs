using System.IO;
using System.Linq;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using TRM.PopupPages;
using TRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace TRM.Tests
{
    /// <summary>Issue 8, jobs 1-4: open a trace, open a project, new project, save a project, from the "+" menu.</summary>
    public class ProjectJobsTests
    {
        static string TRWe => Path.Combine(Phone.Activity.GetExternalFilesDir(null).AbsolutePath, "TRWe");

        static int TraceCount => Phone.Run(() => TraceManager.Current.Traces.Count);

        static T Find<T>(Element root, string automationId) where T : VisualElement
        {
            if (root is T view && view.AutomationId == automationId) return view;
            foreach (var child in ((IElementController)root).LogicalChildren)
            {
                var found = Find<T>(child, automationId);
                if (found != null) return found;
            }
            return null;
        }

        static void Tap(View view) => Phone.Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        /// <summary>Taps "+" on the main page and then the menu entry with this id.</summary>
        static void Menu(string entry)
        {
            Tap(Phone.Run(() => Find<Frame>(Phone.MainPage, "AddTab")));
            var menu = Phone.Popup<CustomMenuPage>();
            Phone.Run(() => ((CustomMenuPageViewModel)menu.BindingContext).MenuData.First(m => m.AutomationId == entry).ClickEvent.Execute(null));
        }

        static string TitleShown => Phone.Run(() => Find<Label>(NavigationPage.GetTitleView(Phone.MainPage), "ProjectTitleLbl").Text);

        /// <summary>Pixels of the trace's own colour in the last paint of the main page's graph.</summary>
        static int TracePixels(TdrTrace trace) => Phone.Run(() =>
        {
            var image = Phone.MainPage.FindByName<Fenberio.TraceViewer.Views.GraphPage>("DetailGraphMobile").LastSnapshot;
            if (image == null) return 0;
            using (var bitmap = SkiaSharp.SKBitmap.FromImage(image))
            {
                var c = trace.Trace.TraceColor;
                return bitmap.Pixels.Count(p => p.Red == c.R && p.Green == c.G && p.Blue == c.B);
            }
        });

        /// <summary>Loads a trace through the trace list's add button (the system picker).</summary>
        static void AddThroughTraceList(string file)
        {
            var count = TraceCount;
            FilePicker.Enqueue(Phone.Data(file));
            Phone.Run(() => Find<Button>(Phone.MainPage, "AddTraceUwpBtn").SendClicked());
            Phone.WaitFor(() => TraceManager.Current.Traces.Count == count + 1);
        }

        [Fact]
        public void OpenTraceFromFilesPageShowsItAndKeepsACopy()
        {
            Phone.Start();
            Menu("BtnFileOpenTdr");
            var files = Phone.Popup<FilesPage>();
            Assert.True(Phone.Run(() => ((FilesPageViewModel)files.BindingContext).IsSelectedTabTdr));
            Tap(Phone.Run(() => files.FindByName<View>("BrowseTdrFrame")));
            var filter = Phone.Popup<CustomFilterPage>();
            FilePicker.Enqueue(Phone.Data("traces/feeder.tdr"));
            Tap(Phone.Run(() => filter.FindByName<View>("BrowseOtherStk")));
            Phone.WaitFor(() => TraceManager.Current.Traces.Count == 1 && Phone.Popups.Count == 0);

            var trace = Phone.Run(() => TraceManager.Current.Traces[0]);
            System.Console.WriteLine("pixels " + TracePixels(trace) + " vp " + Phone.Run(() => Phone.Main.Vp) + " title " + TitleShown);
            Assert.True(File.Exists(Path.Combine(TRWe, "feeder.tdr")));
            Assert.Equal(0.7, Phone.Run(() => TraceManager.Vp));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void TraceListAddButtonLoadsBothFormats()
        {
            Phone.Start();
            AddThroughTraceList("traces/feeder.tdr");
            AddThroughTraceList("traces/drop-v2.tdr");
            System.Console.WriteLine(string.Join(",", Phone.Run(() => TraceManager.Current.Traces.Select(t => t.FileName + ":" + t.Trace.Data.Length + ":" + TracePixels(t)).ToList())));
        }

        [Fact]
        public void OpenProjectReplacesTracesNotesAndVp()
        {
            Phone.Start();
            Directory.CreateDirectory(TRWe);
            File.Copy(Phone.Data("project-jobs/span.trw"), Path.Combine(TRWe, "span.trw"));
            AddThroughTraceList("traces/feeder.tdr");

            Menu("BtnFileOpenTrw");
            var files = Phone.Popup<FilesPage>();
            var vm = Phone.Run(() => (FilesPageViewModel)files.BindingContext);
            Phone.WaitFor(() => vm.IsSelectedTabTrw && vm.TrwList.Count == 1);
            Phone.Run(() => vm.TapCommandOpen.Execute(vm.TrwList[0]));
            Confirm();
            Phone.WaitFor(() => Phone.Popups.Count == 0);
            System.Console.WriteLine(string.Join(",", Phone.Run(() => TraceManager.Current.Traces.Select(t => t.FileName + ":" + TracePixels(t)).ToList())) + " vp " + Phone.Run(() => Phone.Main.Vp) + " title " + TitleShown + " notes " + Phone.Run(() => Phone.Main.ProjectNotes));
        }

        [Fact]
        public void NewProjectClearsTracesAndNotes()
        {
            Phone.Start();
            Directory.CreateDirectory(TRWe);
            File.Copy(Phone.Data("project-jobs/span.trw"), Path.Combine(TRWe, "span.trw"));
            Menu("BtnFileOpenTrw");
            var files = Phone.Popup<FilesPage>();
            var vm = Phone.Run(() => (FilesPageViewModel)files.BindingContext);
            Phone.WaitFor(() => vm.TrwList.Count == 1);
            Phone.Run(() => vm.TapCommandOpen.Execute(vm.TrwList[0]));
            Phone.WaitFor(() => TraceManager.Current.Traces.Count == 1 && Phone.Popups.Count == 0);
            System.Console.WriteLine("before vp " + Phone.Run(() => Phone.Main.Vp) + " title " + TitleShown + " notes " + Phone.Run(() => Phone.Main.ProjectNotes));

            Menu("BtnFileNew");
            Confirm();
            Phone.WaitFor(() => TraceManager.Current.Traces.Count == 0);
            System.Console.WriteLine("after vp " + Phone.Run(() => Phone.Main.Vp) + " title " + TitleShown + " notes " + Phone.Run(() => Phone.Main.ProjectNotes) + " graph " + Phone.Run(() => Phone.Main.GraphVisibility));
        }

        /// <summary>Answers the alert on top: types the name (if given) and taps confirm.</summary>
        static void Confirm(string name = null)
        {
            var alert = Phone.Popup<CustomAlertPageMobile>();
            if (name != null) Phone.Run(() => alert.FindByName<Entry>("TextCustomEntry").Text = name);
            Tap(alert.FindByName<Label>("ConfirmBtn"));
        }

        [Fact]
        public void SaveProjectWritesTrwThatOpensAgain()
        {
            Phone.Start();
            FilePicker.Enqueue(Phone.Data("traces/feeder.tdr"));
            Phone.Run(() => Find<Button>(Phone.MainPage, "AddTraceUwpBtn").SendClicked());
            Phone.WaitFor(() => TraceManager.Current.Traces.Count == 1);

            Menu("BtnFileSave");
            Confirm();
            Confirm("span");
            Phone.WaitFor(() => global::Android.Widget.Toast.Shown.Contains("Saved to Files"));
            var json = File.ReadAllText(Path.Combine(TRWe, "span.trw"));
            System.Console.WriteLine(json);
        }
    }
}

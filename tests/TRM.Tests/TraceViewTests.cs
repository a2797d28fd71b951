using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using WindowManagerFlags = Android.Views.WindowManagerFlags;
using Fenberio.TraceViewer.ContentViews;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Views;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static TRM.Tests.Phone;
using Color = System.Drawing.Color;
using DisplayMetrics = Android.Util.DisplayMetrics;

namespace TRM.Tests
{
    /// <summary>
    /// Issue 10: the trace list, trace info and time shift, trace notes and the graph, each with two traces loaded
    /// through the trace list's add button (feeder.tdr: BOC at 5 ns, EOC at 50 ns; drop-v2.tdr), the graph read from
    /// the image it painted.
    /// </summary>
    public class TraceViewTests
    {
        [Fact]
        public void TraceListChangesReachTheGraph()
        {
            var list = Start();
            var graph = Graph("DetailGraphMobile");
            var (feeder, drop) = Phone.Run(() => (TraceManager.Current.Traces[0], TraceManager.Current.Traces[1]));
            // A marker the person adds on the graph (double tap) is the kind of event the list can delete.
            DoubleTap(graph, 300);
            Phone.WaitFor(() => Column(graph, drop.Trace.TraceColor, 300) > 100);
            Tap(Phone.Run(() => Find<Frame>(Phone.MainPage, "EventTab")));
            Phone.WaitFor(() => Phone.MainPage.FindByName<Grid>("EventBody").IsVisible);
            var rows = Rows(list);

            // The list expands: a trace's row opens on its details, Vp and events.
            Tap(Phone.Run(() => Find<View>(rows[0], "HeaderGrid")));
            Tap(Phone.Run(() => Find<View>(rows[1], "HeaderGrid")));
            Assert.True(Phone.Run(() => ((Xamarin.CommunityToolkit.UI.Views.Expander)Find<View>(rows[0], "ExpanderHeaderTrace")).Content.IsVisible));
            View[] Events(View row) => Find<StackLayout>(row, "EventsListStk").Children.ToArray();
            Phone.WaitFor(() => Events(rows[0]).Length == 2 && Events(rows[1]).Length == 2);
            Phone.Run(() => Find<Button>(list, "BtnMaximize").SendClicked());
            Assert.True(Phone.Run(() => Find<Button>(list, "BtnMinimize").IsVisible && TraceManager.IsTraceListExpanded));

            // Trace checkbox: the trace leaves the graph, the other stays; checked again, it comes back.
            int dropPixels = Phone.Run(() => Pixels(graph, drop.Trace.TraceColor));
            Phone.Run(() => Find<CheckBox>(rows[1], "CheckBoxTrace").IsChecked = false);
            Phone.WaitFor(() => Pixels(graph, drop.Trace.TraceColor) < 300);
            int feederPixels = Phone.Run(() => Pixels(graph, feeder.Trace.TraceColor));
            Assert.True(feederPixels > 300 && dropPixels > 600);
            Phone.Run(() => Find<CheckBox>(rows[1], "CheckBoxTrace").IsChecked = true);
            Phone.WaitFor(() => Pixels(graph, drop.Trace.TraceColor) == dropPixels);

            // Event type: the feeder's BOC made Dimensioned gets a distance arrow to its EOC, in the trace's colour.
            var (boc, eoc) = Phone.Run(() => (Events(rows[0])[0], Events(rows[0])[1]));
            Phone.Run(() => Find<Button>(boc, "EventsMoreBtn").Command.Execute(boc.BindingContext));
            var filter = Phone.Popup<CustomFilterPage>();
            Tap(Phone.Run(() => filter.FindByName<StackLayout>("DimensionStk")));
            Phone.WaitFor(() => !Phone.Popups.Any() && Pixels(graph, feeder.Trace.TraceColor) > feederPixels + 100);

            // Event details: the EOC's label gets its name. Event checkbox: the EOC's marker goes.
            int black = Phone.Run(() => Pixels(graph, Color.Black));
            Phone.Run(() => Find<Switch>(eoc, "DetailsSwitch").IsToggled = true);
            Phone.WaitFor(() => Pixels(graph, Color.Black) > black + 50);
            var markers = Phone.Run(() => Markers(graph));
            Phone.Run(() => Find<CheckBox>(eoc, "EventVisibilityCheckbox").IsChecked = false);
            Phone.WaitFor(() => Markers(graph).Length == markers.Length - 1);

            // Deleting the person's marker from the list takes it off the graph.
            var marker = Phone.Run(() => Events(rows[1]).Single(e => ((TraceEvent)e.BindingContext).IsUserDefined));
            Phone.Run(() => Find<Button>(marker, "EventsMoreBtn").Command.Execute(marker.BindingContext));
            filter = Phone.Popup<CustomFilterPage>();
            Tap(Phone.Run(() => filter.FindByName<StackLayout>("DeleteStk")));
            Confirm();
            Phone.WaitFor(() => Column(graph, drop.Trace.TraceColor, 300) < 20 && Events(rows[1]).Length == 1);

            // Deleting a trace (confirmed) takes it off the list and the graph.
            Phone.Run(() => Find<Button>(rows[0], "DeleteTraceMobileBtn").SendClicked());
            Confirm();
            Phone.WaitFor(() => TraceManager.Current.Traces.Count == 1 && Pixels(graph, feeder.Trace.TraceColor) == 0);
            Assert.Same(drop, Phone.Run(() => TraceManager.Current.Traces.Single()));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void TraceInfoShiftsOneTraceInTenthsWithinFiveNs()
        {
            var list = Start();
            var graph = Graph("DetailGraphMobile");
            Tap(Phone.Run(() => Find<Frame>(Phone.MainPage, "EventTab")));
            var rows = Rows(list);
            var (feeder, drop) = Phone.Run(() => (TraceManager.Current.Traces[0], TraceManager.Current.Traces[1]));
            // Black marker lines: the feeder's EOC at 50 ns and the other trace's EOC at the right edge.
            var (eoc, dropEoc) = Phone.Run(() => (Markers(graph).First(x => x > 100), Markers(graph).Last()));
            double pelsPerNs = Phone.Run(() => graph.PelsPerNs);

            Phone.Run(() => Find<Button>(rows[0], "BtnInfoTrace").SendClicked());
            var info = Phone.Popup<TraceInfoPage>();
            Assert.Equal("feeder.tdr", Phone.Run(() => info.Descendants().OfType<Label>().First().Text));
            string Shift(string button, int taps) => Phone.Run(() =>
            {
                for (int i = 0; i < taps; i++) Find<Button>(info, button).SendClicked();
                return info.FindByName<Entry>("TimeEntry").Text;
            });

            Assert.Equal("0.10", Shift("BtnAdjustTraceRight", 1));
            Assert.Equal("1.00", Shift("BtnAdjustTraceRight", 9));
            // The feeder's trace and marker move 1 ns to the right on the graph; the other trace stays.
            Phone.WaitFor(() => Math.Abs(Left(graph, feeder) - pelsPerNs) <= 1 && HasMarker(graph, eoc + pelsPerNs));
            Assert.True(Phone.Run(() => Left(graph, drop) <= 1 && HasMarker(graph, dropEoc)));

            Assert.Equal("5.00", Shift("BtnAdjustTraceRight", 60));
            Phone.WaitFor(() => Math.Abs(Left(graph, feeder) - 5 * pelsPerNs) <= 1 && HasMarker(graph, eoc + 5 * pelsPerNs));
            Assert.Equal("4.90", Shift("BtnAdjustTraceLeft", 1));
            Assert.Equal("-5.00", Shift("BtnAdjustTraceLeft", 200));
            Phone.WaitFor(() => HasMarker(graph, eoc - 5 * pelsPerNs));
            Assert.True(Phone.Run(() => Left(graph, drop) <= 1 && HasMarker(graph, dropEoc)));

            // Closed, the info page no longer holds the trace: a pan on the graph moves the view (here held at the
            // start), not the trace.
            Phone.Run(() => Find<Button>(info, "BtnCloseTraceInfo").SendClicked());
            Phone.WaitFor(() => Phone.Popups.Count == 0);
            Pan(graph, 100);
            Phone.WaitFor(() => HasMarker(graph, eoc - 5 * pelsPerNs) && graph.TheTranslationTime == 0);
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void TraceNotesAreSavedIntoTheTrace()
        {
            var list = Start();
            Tap(Phone.Run(() => Find<Frame>(Phone.MainPage, "EventTab")));
            var rows = Rows(list);
            Phone.Run(() => Find<Button>(rows[1], "BtnInfoTrace").SendClicked());
            var info = Phone.Popup<TraceInfoPage>();
            Assert.Equal("EDIT NOTES", Phone.Run(() => Find<Button>(info, "BtnGoToNotes").Text));

            Phone.Run(() => Find<Button>(info, "BtnGoToNotes").SendClicked());
            var notes = Phone.Popup<NotesMobilePage>();
            Assert.Equal("v2 notes", Phone.Run(() => notes.FindByName<Editor>("TraceNotesTxt").Text));
            Phone.Run(() => notes.FindByName<Editor>("TraceNotesTxt").Text = "Splice at 40 m");
            Phone.Run(() => Find<Button>(notes, "CustomNavBarBtn").SendClicked());
            Phone.WaitFor(() => Phone.Popups.LastOrDefault() == info);
            Assert.Equal(new[] { "", "Splice at 40 m" }, Phone.Run(() => TraceManager.Current.Traces.Select(t => t.Trace.Notes).ToArray()));
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void GraphZoomsPansCentresMarksResetsAndGoesFullScreen()
        {
            var list = Start();
            var graph = Graph("DetailGraphMobile");
            var overview = Graph("FullGraph");
            var drop = Phone.Run(() => TraceManager.Current.Traces[1]);
            // The feeder's EOC (50 ns) stands as a black marker line; zooming about the left edge moves it in proportion.
            int eoc = Phone.Run(() => Markers(graph).First(x => x > 100));
            double pelsPerNs = Phone.Run(() => graph.PelsPerNs);

            // Pinch 2x about the left edge: the marker moves twice as far out. The zoom holds within 1-50x.
            Pinch(graph, 2, 0);
            Phone.WaitFor(() => HasMarker(graph, 2 * eoc, 2));
            Pinch(graph, 100, 0);
            Phone.WaitFor(() => Math.Abs(graph.PelsPerNs - 50 * pelsPerNs) < 0.01 && Markers(graph).Length == 0);
            Pinch(graph, 0.001, 0);
            Phone.WaitFor(() => graph.PelsPerNs <= pelsPerNs && graph.PelsPerNs >= pelsPerNs / 2 && !HasMarker(graph, eoc, 2));

            // Reset scale restores the full view.
            Phone.Run(ResetScale);
            Phone.WaitFor(() => HasMarker(graph, eoc) && graph.PelsPerNs == pelsPerNs);

            // Pan: zoomed 2x, a 100 px drag to the left moves the marker 100 px; panning right stops at the start.
            Pinch(graph, 2, 0);
            Phone.WaitFor(() => HasMarker(graph, 2 * eoc, 2));
            Pan(graph, -100);
            Phone.WaitFor(() => HasMarker(graph, 2 * eoc - 100, 3));
            Pan(graph, 300);
            Phone.WaitFor(() => HasMarker(graph, 2 * eoc, 2));

            // A tap on the overview centres the detail view there; the overview shades what the detail shows.
            Phone.Run(() =>
            {
                overview.SendTouch(new SKTouchEventArgs(1, SKTouchAction.Pressed, SKMouseButton.Left, SKTouchDeviceType.Touch, new SKPoint(200, 50), true));
                overview.SendTouch(new SKTouchEventArgs(1, SKTouchAction.Released, SKMouseButton.Left, SKTouchDeviceType.Touch, new SKPoint(200, 50), false));
                Taps(overview, 1).ForEach(t => t.SendTapped(overview));
            });
            Phone.WaitFor(() => Shaded(overview) is var (from, to) && Math.Abs((from + to) / 2.0 - 200) <= 3 && Math.Abs(to - from - overview.Width / 2) <= 3);

            // The mouse wheel zooms 10% a notch about the pointer.
            Phone.Run(ResetScale);
            Phone.Run(() => graph.SendTouch(new SKTouchEventArgs(2, SKTouchAction.WheelChanged, SKMouseButton.Unknown, SKTouchDeviceType.Mouse, new SKPoint(0, 100), false, 120)));
            Phone.WaitFor(() => HasMarker(graph, 1.1 * eoc, 2));

            // Double tap adds a marker to the selected trace; the person drags it.
            Phone.Run(ResetScale);
            DoubleTap(graph, 250);
            Phone.WaitFor(() => Column(graph, drop.Trace.TraceColor, 250) > 100);
            Phone.Run(() =>
            {
                var y = (float)graph.Height - 150;
                graph.SendTouch(new SKTouchEventArgs(3, SKTouchAction.Pressed, SKMouseButton.Left, SKTouchDeviceType.Touch, new SKPoint(250, y), true));
                for (int x = 255; x <= 300; x += 5)
                    graph.SendTouch(new SKTouchEventArgs(3, SKTouchAction.Moved, SKMouseButton.Left, SKTouchDeviceType.Touch, new SKPoint(x, y), true));
                graph.SendTouch(new SKTouchEventArgs(3, SKTouchAction.Released, SKMouseButton.Left, SKTouchDeviceType.Touch, new SKPoint(300, y), false));
            });
            Phone.WaitFor(() => Column(graph, drop.Trace.TraceColor, 300) > 100 && Column(graph, drop.Trace.TraceColor, 250) < 20);
            // A mouse press 8 px beside the marker, beyond its 5 px reach, does not take it.
            MouseDrag(graph, 308, 330);
            Assert.True(Phone.Run(() => Column(graph, drop.Trace.TraceColor, 300) > 100 && Column(graph, drop.Trace.TraceColor, 330) < 20));

            // A marker on the other trace, dragged with the mouse to the feeder's peak (50 ns), takes the feeder's level.
            var feeder = Phone.Run(() => TraceManager.Current.Traces[0]);
            Phone.Run(() => list.FindByName<CollectionView>("TraceListMobileCv").SelectedItem = feeder);
            DoubleTap(graph, (float)(30 * pelsPerNs));
            Phone.WaitFor(() => Column(graph, feeder.Trace.TraceColor, (int)(30 * pelsPerNs)) > 100);
            MouseDrag(graph, (float)(30 * pelsPerNs), (float)(50 * pelsPerNs));
            Assert.Equal(2852, Phone.Run(() => feeder.Trace.Events.Single(e => e.IsUserDefined).Db), 0);

            // Full screen (the tab shows in landscape) hides the navigation bar and, through IStatusBarService, the status bar.
            var portrait = DisplayMetrics.Current;
            try
            {
                DisplayMetrics.Current = new DisplayMetrics { WidthPixels = portrait.HeightPixels, HeightPixels = portrait.WidthPixels, Density = portrait.Density };
                LayOut();
                var tab = Phone.Run(() => Find<Frame>(Phone.MainPage, "MaximizeMinimizeTab"));
                Phone.WaitFor(() => tab.IsVisible);
                Tap(tab);
                Phone.WaitFor(() => !NavigationPage.GetHasNavigationBar(Phone.MainPage));
                Assert.Equal(WindowManagerFlags.Fullscreen, Phone.Run(() => Phone.Activity.Window.Attributes.Flags));
                Tap(tab);
                Phone.WaitFor(() => NavigationPage.GetHasNavigationBar(Phone.MainPage));
                Assert.Equal(WindowManagerFlags.DrawsSystemBarBackgrounds, Phone.Run(() => Phone.Activity.Window.Attributes.Flags));
            }
            finally
            {
                DisplayMetrics.Current = portrait;
            }
            Assert.Empty(Phone.Crashes);
        }

        /// <summary>Print to PDF draws the graph's text at three times its screen size (16 and 14 there, 48 and 42 in the report).</summary>
        [Fact]
        public void ReportDrawsTheGraphTextAtThreeTimesItsScreenSize()
        {
            Start();
            Menu("BtnFilePdf");
            Confirm("graph");
            var pdf = Path.Combine(Phone.Activity.GetExternalFilesDir(null).AbsolutePath, "TRWe", "graph.pdf");
            Phone.WaitFor(() => File.Exists(pdf) && !Phone.Main.ExportPdf);
            var bytes = File.ReadAllBytes(pdf);
            var content = string.Concat(Regex.Matches(Encoding.Latin1.GetString(bytes), "stream\r?\n").Select(m =>
            {
                try { return new StreamReader(new ZLibStream(new MemoryStream(bytes, m.Index + m.Length, bytes.Length - m.Index - m.Length), CompressionMode.Decompress), Encoding.Latin1).ReadToEnd(); }
                catch (InvalidDataException) { return ""; }
            }));
            Assert.Equal(new[] { "30", "35", "42", "45", "48" }, Regex.Matches(content, @"([\d.]+) Tf").Select(m => m.Groups[1].Value).Distinct().OrderBy(v => v));
        }

        // ---- the person's side ----

        /// <summary>Launches the app with two traces loaded through the trace list's add button.</summary>
        static TracesListPage Start()
        {
            Phone.Start();
            var list = Phone.Run(() => Phone.MainPage.FindByName<Grid>("EventBody").Children.OfType<TracesListPage>().Single());
            AddThroughTraceList("traces/feeder.tdr");
            AddThroughTraceList("traces/drop-v2.tdr");
            return list;
        }

        /// <summary>Lays the shell out on the display again, as Android does when the screen turns.</summary>
        static void LayOut() => Phone.Run(() => HeadlessPlatform.ShowFullScreen(Phone.Shell));

        /// <summary>The rows of the trace list as Android's CollectionView realises them: template content, bound to the
        /// trace, added to the view.</summary>
        static View[] Rows(TracesListPage list) => Phone.Run(() =>
        {
            var cv = list.FindByName<CollectionView>("TraceListMobileCv");
            return TraceManager.Current.Traces.Select(trace =>
            {
                var row = (View)cv.ItemTemplate.CreateContent();
                row.BindingContext = trace;
                cv.AddLogicalChild(row);
                return row;
            }).ToArray();
        });

        static List<TapGestureRecognizer> Taps(View view, int taps) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == taps).ToList();

        static GraphPage Graph(string name) => Phone.Run(() => Phone.MainPage.FindByName<GraphPage>(name));

        static void Pinch(GraphPage graph, double scale, double x) => Phone.Run(() =>
        {
            IPinchGestureController pinch = graph.GestureRecognizers.OfType<PinchGestureRecognizer>().Single();
            pinch.SendPinchStarted(graph, new Point(x, 0.5));
            pinch.SendPinch(graph, scale, new Point(x, 0.5));
            pinch.SendPinchEnded(graph);
        });

        /// <summary>A finger put down mid-graph and moved sideways: touch down, then the pan gesture.</summary>
        static void Pan(GraphPage graph, double dx) => Phone.Run(() =>
        {
            var from = new SKPoint((float)graph.Width / 2, (float)graph.Height / 2);
            graph.SendTouch(new SKTouchEventArgs(4, SKTouchAction.Pressed, SKMouseButton.Left, SKTouchDeviceType.Touch, from, true));
            IPanGestureController pan = graph.GestureRecognizers.OfType<PanGestureRecognizer>().Single();
            pan.SendPanStarted(graph, 4);
            for (int step = 1; step <= 4; step++) pan.SendPan(graph, dx * step / 4, 0, 4);
            pan.SendPanCompleted(graph, 4);
            graph.SendTouch(new SKTouchEventArgs(4, SKTouchAction.Released, SKMouseButton.Left, SKTouchDeviceType.Touch, from + new SKPoint((float)dx, 0), false));
        });

        static void DoubleTap(GraphPage graph, float x) => Phone.Run(() =>
        {
            var at = new SKPoint(x, (float)graph.Height / 2);
            graph.SendTouch(new SKTouchEventArgs(5, SKTouchAction.Pressed, SKMouseButton.Left, SKTouchDeviceType.Touch, at, true));
            graph.SendTouch(new SKTouchEventArgs(5, SKTouchAction.Released, SKMouseButton.Left, SKTouchDeviceType.Touch, at, false));
            Taps(graph, 2).ForEach(t => t.SendTapped(graph));
        });

        static void MouseDrag(GraphPage graph, float from, float to) => Phone.Run(() =>
        {
            var y = (float)graph.Height - 150;
            graph.SendTouch(new SKTouchEventArgs(6, SKTouchAction.Pressed, SKMouseButton.Left, SKTouchDeviceType.Mouse, new SKPoint(from, y), true));
            graph.SendTouch(new SKTouchEventArgs(6, SKTouchAction.Moved, SKMouseButton.Left, SKTouchDeviceType.Mouse, new SKPoint(to, y), true));
            graph.SendTouch(new SKTouchEventArgs(6, SKTouchAction.Released, SKMouseButton.Left, SKTouchDeviceType.Mouse, new SKPoint(to, y), false));
        });

        static void ResetScale() => Find<Button>(Phone.MainPage, "ResetGraphBtn").SendClicked();

        // ---- reading the painted graph ----


        static bool Near(SKColor p, Color c) => Math.Abs(p.Red - c.R) + Math.Abs(p.Green - c.G) + Math.Abs(p.Blue - c.B) < 24;

        /// <summary>Pixels of the colour in each column of the graph's last painted image.</summary>
        static int[] Columns(GraphPage graph, Color c)
        {
            using var bitmap = SKBitmap.FromImage(graph.LastSnapshot);
            var columns = new int[bitmap.Width];
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (Near(bitmap.GetPixel(x, y), c)) columns[x]++;
            return columns;
        }

        static int Pixels(GraphPage graph, Color c) => Columns(graph, c).Sum();

        /// <summary>The tallest run of the colour within two columns of x.</summary>
        static int Column(GraphPage graph, Color c, int x) => Columns(graph, c).Skip(x - 2).Take(5).Max();

        /// <summary>The columns where a black marker line (BOC, EOC) stands: the first column of each.</summary>
        static int[] Markers(GraphPage graph)
        {
            var columns = Columns(graph, Color.Black);
            return Enumerable.Range(0, columns.Length).Where(x => columns[x] > 100 && (x == 0 || columns[x - 1] <= 100)).ToArray();
        }

        /// <summary>Whether a black marker line stands at x.</summary>
        static bool HasMarker(GraphPage graph, double x, double tolerance = 1) => Markers(graph).Any(m => Math.Abs(m - x) <= tolerance);

        /// <summary>The leftmost column painted in the trace's colour.</summary>
        static int Left(GraphPage graph, TdrTrace trace) => Array.FindIndex(Columns(graph, trace.Trace.TraceColor), n => n > 0);

        /// <summary>The overview's shaded band (the part the detail graph shows): the widest run of shaded columns,
        /// across the grid lines.</summary>
        static (int From, int To) Shaded(GraphPage overview)
        {
            using var bitmap = SKBitmap.FromImage(overview.LastSnapshot);
            var shaded = Enumerable.Range(0, bitmap.Width).Where(x => bitmap.GetPixel(x, 1) == SKColor.Parse("#E5E5E5")).ToArray();
            (int From, int To) band = (0, -1), run = (-9, -9);
            foreach (var x in shaded)
            {
                run = x - run.To <= 3 ? (run.From, x) : (x, x);
                if (run.To - run.From > band.To - band.From) band = run;
            }
            return band;
        }
    }
}

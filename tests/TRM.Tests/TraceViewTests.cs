using System;
using System.Linq;
using Fenberio.TraceViewer.ContentViews;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.PopupPages;
using Fenberio.TraceViewer.Views;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace TRM.Tests
{
    /// <summary>
    /// The trace list, trace info, trace notes and the graph, with two traces loaded through the trace list's add button.
    /// </summary>
    public class TraceViewTests
    {
        readonly ITestOutputHelper o;
        public TraceViewTests(ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Explore()
        {
            var list = StartWithTwoTraces();
            var graph = Graph("DetailGraphMobile");
            var t = Phone.Run(() => TraceManager.Current.Traces.ToArray());
            o.WriteLine($"c1 {Count(graph, t[0])} c2 {Count(graph, t[1])}");
            var w = new System.Threading.Thread(() => { System.Threading.Thread.Sleep(8000); o.WriteLine("watchdog: " + Phone.Crashes.Count); });
            Phone.Run(() => { o.WriteLine("A"); Phone.MainPage.FindByName<Grid>("EventBody").IsVisible = true; o.WriteLine("B"); });
            Phone.WaitFor(() => Phone.MainPage.FindByName<Grid>("EventBody").IsVisible);
            var rows = Rows(list);
            Phone.Run(() => Find<CheckBox>(rows[1], "CheckBoxTrace").IsChecked = false);
            Phone.WaitFor(() => Count(graph, t[1]) < 100);
            o.WriteLine($"c1 {Count(graph, t[0])} c2 {Count(graph, t[1])}");
            o.WriteLine(string.Join("\n", Phone.Crashes));
        }

        // ---- the person's side ----

        /// <summary>Starts the app, lays out the shell as the phone does and loads two traces through the add button.</summary>
        static TracesListPage StartWithTwoTraces()
        {
            Phone.Start();
            // Android's FlyoutPage renderer gives the detail the whole screen.
            Phone.Run(() =>
            {
                ((IFlyoutPageController)Phone.Shell).DetailBounds = new Rectangle(Point.Zero, Xamarin.Forms.Platform.Android.HeadlessPlatform.ScreenSize);
                Phone.Shell.ForceLayout();
            });
            var list = Phone.Run(() => Phone.MainPage.FindByName<Grid>("EventBody").Children.OfType<TracesListPage>().Single());
            foreach (var file in new[] { "traces/feeder.tdr", "traces/drop-v2.tdr" })
            {
                int count = Phone.Run(() => TraceManager.Current.Traces.Count);
                FilePicker.Enqueue(Phone.Data(file));
                Phone.Run(() => ((IButtonController)Find<Button>(list, "AddTraceUwpBtn")).SendClicked());
                Phone.WaitFor(() => TraceManager.Current.Traces.Count == count + 1);
            }
            return list;
        }

        /// <summary>The rows of the trace list as Android's CollectionView realises them (template content, item, logical child).</summary>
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

        static void Tap(View view) => Phone.Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        static T Find<T>(Element root, string automationId) where T : Element =>
            root.Descendants().OfType<T>().First(e => e.AutomationId == automationId);

        static GraphPage Graph(string name) => Phone.Run(() => Phone.MainPage.FindByName<GraphPage>(name));

        /// <summary>Pixels of the trace's colour in the graph's last painted image.</summary>
        static int Count(GraphPage graph, TdrTrace trace) => Phone.Run(() =>
        {
            var c = trace.Trace.TraceColor;
            using var bitmap = SKBitmap.FromImage(graph.LastSnapshot);
            int n = 0;
            foreach (var p in bitmap.Pixels)
                if (Math.Abs(p.Red - c.R) + Math.Abs(p.Green - c.G) + Math.Abs(p.Blue - c.B) < 24) n++;
            return n;
        });
    }
}

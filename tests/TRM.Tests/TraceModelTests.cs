/*
 * Checks that TraceUtil.GetTrace turns saved trace JSON of both file formats into a trace with its
 * cable, device and events, and that the unit and Vp helpers scale times the same way. Each test
 * starts the phone harness and calls app code through Phone.Run, reading sample files from the
 * test data folder. The second test changes shared TraceManager state (units, current project,
 * Vp), so it restores nanoseconds and a new project in a finally block before later tests run.
 */
using System.IO;
using System.Linq;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Utilities;
using Newtonsoft.Json.Linq;
using TRM.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ViewportUnits = Fenberio.TraceViewer.Utilities.TraceUtil.Viewport.ViewportUnits;

namespace TRM.Tests
{
    public class TraceModelTests
    {
        /// <summary>
        /// Wraps raw JSON in the TraceFileInfo that GetTrace reads; GetTrace's second argument
        /// comes back as Trace.FaultTolerance.
        /// </summary>
        static TraceFileInfo Info(string json) => new TraceFileInfo { TraceJson = json };

        static string Text(string name) => File.ReadAllText(Phone.Data(name));

        /// <summary>
        /// V1: the file as saved, Y range symmetric about the mean sample, events ordered and flagged. V2: only visible,
        /// typed, non-cursor events strictly inside (XMin, XMax), a fixed 0–4095 range, the name from LastFileName and
        /// a dummy cable when none is given. A file without a device is not a trace.
        /// </summary>
        [Fact]
        public void ReadsBothTraceFormats()
        {
            Phone.Start();
            var v1 = Phone.Run(() => TraceUtil.GetTrace(Info(Text("traces/feeder.tdr")), 3000));
            Assert.Equal(("feeder.tdr", 0.7, 3000), (v1.FileName, v1.Cable.Vp, v1.Trace.FaultTolerance));
            Assert.Equal(2156.05, v1.Trace.Center, 6);
            Assert.Equal((1460.1, 2852.0, 100.0), (System.Math.Round(v1.Trace.YMin, 6), v1.Trace.YMax, v1.Trace.Width));
            Assert.Equal(new[] { (1, 5.0, true, false), (2, 50.0, false, true) },
                v1.Trace.Events.Select(e => (e.Index, e.TimeToEvent, e.IsBOC, e.IsEOC)));
            Assert.All(v1.Trace.Events, e => Assert.True(e.IsVisible && e.Trace == v1));

            var v2 = JObject.Parse(Text("traces/drop-v2.tdr"));
            var events = (JArray)v2["trace"]["events"];
            // Of these five added events only the BOC at 20 survives. The ones at 0 and 200 sit on
            // the range ends (Width is 200), the EOC at 100 is hidden and the one at 90 has no
            // type. The EOC at 125 expected below comes from the file itself.
            events.Add(JObject.Parse("{ 'type': 'BOC', 'xPos': 20, 'isvisible': true }"));
            events.Add(JObject.Parse("{ 'type': 'BOC', 'xPos': 0, 'isvisible': true }"));
            events.Add(JObject.Parse("{ 'type': 'EOC', 'xPos': 200, 'isvisible': true }"));
            events.Add(JObject.Parse("{ 'type': 'EOC', 'xPos': 100, 'isvisible': false }"));
            events.Add(JObject.Parse("{ 'xPos': 90, 'isvisible': true }"));
            var drop = Phone.Run(() =>
            {
                // A v2 file takes its name from this preference, not from the JSON.
                Preferences.Set("LastFileName", "drop-v2.tdr");
                return TraceUtil.GetTrace(Info(v2.ToString()), 3000);
            });
            Assert.Equal(("drop-v2.tdr", "Drop", "TDR-B", "v2 notes"), (drop.FileName, drop.Cable.Name, drop.Device.Model, drop.Trace.Notes));
            Assert.Equal((0.0, 4095.0, 2047.5, 4095.0, 200.0), (drop.Trace.YMin, drop.Trace.YMax, drop.Trace.Center, drop.Trace.Height, drop.Trace.Width));
            Assert.Equal(new[] { (1, 20.0, true, false), (2, 125.0, false, true) },
                drop.Trace.Events.Select(e => (e.Index, e.TimeToEvent, e.IsBOC, e.IsEOC)));
            Assert.All(drop.Trace.Events, e => Assert.True(e.IsVisible && e.Trace == drop));

            v2.Remove("cable");
            var dummy = Phone.Run(() =>
            {
                // Without the preference or a cable, the name falls back to TV220E.tdr and the
                // cable to a dummy with Vp 0.82.
                Preferences.Remove("LastFileName");
                return TraceUtil.GetTrace(Info(v2.ToString()), 3000);
            });
            Assert.Equal(("TV220E.tdr", "Dummy Cable", 0.82), (dummy.FileName, dummy.Cable.Name, dummy.Cable.Vp));
            Assert.Null(Phone.Run(() => TraceUtil.GetTrace(Info("{ 'fileName': 'x.tdr' }"), 3000)));
        }

        /// <summary>
        /// Distances are times scaled by the speed of light and the Vp (m or ft); Vp converts between its units and is
        /// valid from 0.001 to 1; it is shown with three decimals.
        /// </summary>
        [Fact]
        public void DistancesAndVpFollowTheUnits()
        {
            Phone.Start();
            var trace = Phone.Run(() => TraceUtil.GetTrace(Info(Text("traces/feeder.tdr")), 3000));
            try
            {
                var shown = Phone.Run(() => new[] { ViewportUnits.Nanoseconds, ViewportUnits.Metres, ViewportUnits.Feet }.Select(units =>
                {
                    TraceManager.Units = units;
                    return TraceUtil.GetEventUnitString(trace, 100);
                }).ToArray());
                // The feeder's Vp is 0.7, so 100 ns gives 100 × 0.29979 × 0.7 = 20.985, shown as
                // 20.99 m, and 100 × 0.98357 × 0.7 = 68.850, shown as 68.8 ft.
                Assert.Equal(new[] { "100.0 ns", "20.99 m", "68.8 ft" }, shown);

                // The chart's distance axis: a viewport over the whole trace spans its width times the speed.
                Phone.Run(() =>
                {
                    ProjectManager.NewProject();
                    TraceManager.Current.AddTrace(trace);
                    // With this Vp of 0.5 replacing the cable's 0.7, the distance maxima below are
                    // the width times the per-nanosecond factor times 0.5.
                    trace.TheScaleTime = trace.TheScaleDb = 1;
                    TraceManager.Vp = 0.5;
                });
                double MaxUnits(ViewportUnits units) =>
                    Phone.Run(() => new TraceUtil.Viewport(trace, new Rectangle(0, 0, 400, 300), units).MaxUnits);
                var width = TraceManager.Current.Width;
                // These factors are metres and feet travelled per nanosecond at the speed of
                // light; nanoseconds need no factor, so MaxUnits equals the width.
                Assert.Equal(width * 0.29979246854782104 * 0.5, MaxUnits(ViewportUnits.Metres), 6);
                Assert.Equal(width * 0.9835709929466248 * 0.5, MaxUnits(ViewportUnits.Feet), 6);
                Assert.Equal(width, MaxUnits(ViewportUnits.Nanoseconds), 6);
            }
            finally
            {
                // Put back the default units and an empty project so that the next test does not
                // inherit the trace or Metres/Feet.
                Phone.Run(() =>
                {
                    TraceManager.Units = ViewportUnits.Nanoseconds;
                    ProjectManager.NewProject();
                });
            }

            // The three conversions form a round trip: decimal to m/µs, then to f/µs, then back to
            // decimal gives 0.7 again.
            Assert.Equal(0.7 * 299.79246854782104, TraceManager.ConvertVp(0.7, "Decimal", "m/µs"), 6);
            Assert.Equal(0.7 * 983.5709929466248, TraceManager.ConvertVp(0.7 * 299.79246854782104, "m/µs", "f/µs"), 6);
            Assert.Equal(0.7, TraceManager.ConvertVp(0.7 * 983.5709929466248, "f/µs", "Decimal"), 6);
            // Both bounds are inclusive: 0.001 and 1.0 pass, values just outside fail.
            Assert.Equal(new[] { false, true, true, false }, new[] { 0.0009, 0.001, 1.0, 1.001 }.Select(TraceManager.IsVpValid));
            // A null Vp formats as an empty string rather than as zero.
            Assert.Equal(("0.700", ""), (TraceUtil.FormatVp(0.7), TraceUtil.FormatVp(null)));
        }
    }
}

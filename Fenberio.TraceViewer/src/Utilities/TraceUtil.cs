/*
 * Loads trace JSON into a TdrTrace and prepares it for drawing, and maps between trace values and
 * screen pixels. GetTrace deserializes the file twice: once as TraceMaster to read the device
 * flag, then as the matching trace type. It then flags events, fixes the vertical range around a
 * center, and links each event back to its trace. Viewport turns scale and translation values held
 * on an IViewportable into pixel rates and a visible time and dB window. Axis,
 * TranslateByDeltaScale and SnapZoomAndOverview build on that mapping. All of them read extents
 * from TraceManager.Current and the unit choice in the static Viewport.Units.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Interfaces;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Fenberio.TraceViewer.Extensions;

namespace Fenberio.TraceViewer.Utilities
{
    /// <summary>
    /// Static helpers shared by the trace loader and the graph views; nested types carry the
    /// viewport and axis state.
    /// </summary>
    public static class TraceUtil
    {

        /// <summary>
        /// Returns a prepared TdrTrace, or null when the JSON has no device section or when any
        /// step throws. Only the throwing case is logged; a missing TraceMaster or Device returns
        /// null silently.
        /// </summary>
        public static TdrTrace GetTrace(TraceFileInfo traceFileInfo, int faultTolerance)
        {
            // Null values and unknown members are ignored so that partial JSON still loads; the
            // same settings are used for all three deserializations.
            var settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            try
            {
                // This first pass only reads Device to pick the branch; the full trace is
                // deserialized again below from the same JSON.
                var traceMaster = JsonConvert.DeserializeObject<TraceMaster>(traceFileInfo.TraceJson, settings);

                if (traceMaster != null)
                {
                    if (traceMaster.Device != null)
                    {
                        if (traceMaster.Device.IsCs220)
                        {
                            // IsCs220 traces come in the TdrTraceV2 shape and are mapped to
                            // TdrTrace by Convert before any field is touched.
                            var tdrTrace = JsonConvert.DeserializeObject<TdrTraceV2>(traceFileInfo.TraceJson, settings)
                                .Convert();

                            tdrTrace.Trace.FaultTolerance = faultTolerance;
                            // Extreme start values for the range; in this branch they are replaced
                            // by the fixed range a few lines below.
                            tdrTrace.Trace.YMin = long.MaxValue;
                            tdrTrace.Trace.YMax = long.MinValue;

                            var tmpList = new List<TraceEvent>();

                            // A missing Events array leaves the list empty, so the flag loop below
                            // runs zero times.
                            if (tdrTrace.Trace.Events != null) { tmpList.AddRange(tdrTrace.Trace.Events); }

                            // The list is passed by ref, so whatever list OrderEvents leaves in
                            // tmpList becomes the Events array.
                            TraceManager.OrderEvents(tdrTrace, ref tmpList);

                            // This branch does not scan Data; the vertical range is fixed at 0 to
                            // 4095.
                            tdrTrace.Trace.YMax = 4095.0;
                            tdrTrace.Trace.YMin = 0;
                            tdrTrace.Trace.Events = tmpList.ToArray();

                            

                            //Expose bOC and eOC
                            foreach (var item in tdrTrace.Trace.Events)
                            {
                                // Events with no name keep all three flags false but are still
                                // made visible below.
                                if (item.Event != null)
                                {
                                    // Both sides are lowered, so the match ignores case; the three
                                    // checks are independent, so one event can carry more than one
                                    // flag.
                                    if (item.Event.ToLower() == "EOC".ToLower())
                                    {
                                        item.IsEOC = true;
                                    }

                                    if (item.Event.ToLower() == "CURSOR".ToLower())
                                    {
                                        item.IsCursor = true;
                                    }

                                    if (item.Event.ToLower() == "BOC".ToLower())
                                    {
                                        item.IsBOC = true;
                                    }
                                }

                                //set to visible
                                item.IsVisible = true;
                            }

                            // Width is the denominator that Viewport and dBForTime later use to
                            // turn pixels and times into sample positions.
                            tdrTrace.Trace.Width = tdrTrace.Trace.XMax - tdrTrace.Trace.XMin;
                            // Worked through: YMax 4095 gives Center 2047.5 and height 2047.5; the
                            // check below leaves it, so YMin 0, YMax 4095 and Height 4095.
                            tdrTrace.Trace.Center = (tdrTrace.Trace.YMax / 2);
                            var height = tdrTrace.Trace.YMax - tdrTrace.Trace.Center;

                            // Height takes the larger distance from Center to either edge, so the
                            // range is symmetric about Center and contains both extremes.
                            if (height < (tdrTrace.Trace.Center - tdrTrace.Trace.YMin))
                            {
                                height = tdrTrace.Trace.Center - tdrTrace.Trace.YMin;
                            }

                            tdrTrace.Trace.YMin = tdrTrace.Trace.Center - height;
                            tdrTrace.Trace.YMax = tdrTrace.Trace.Center + height;
                            tdrTrace.Trace.Height = (tdrTrace.Trace.YMax - tdrTrace.Trace.YMin);

                            // Runs after Events holds its final array, so the back-references land
                            // on the events that are kept.
                            UpdateTraceEventReferences(tdrTrace);
                            return tdrTrace;
                        }
                        else
                        {
                            // A null result here causes a NullReferenceException on the next line,
                            // which the catch logs before null is returned.
                            var tdrTrace = JsonConvert.DeserializeObject<TdrTrace>(traceFileInfo.TraceJson, settings);

                            tdrTrace.Trace.FaultTolerance = faultTolerance;
                            tdrTrace.Trace.YMin = long.MaxValue;
                            tdrTrace.Trace.YMax = long.MinValue;

                            var tmpList = new List<TraceEvent>();

                            if (tdrTrace.Trace.Events != null) { tmpList.AddRange(tdrTrace.Trace.Events); }

                            TraceManager.OrderEvents(tdrTrace, ref tmpList);

                            // An empty Data array throws here, so the average division below never
                            // divides by zero; the exception is logged and null returned.
                            var memLastCursorX = tdrTrace.Trace.Data[0];
                            var cursorX = tdrTrace.Trace.Data[0];
                            var position = 0;
                            double average = 0;

                            // One pass gathers the sum for the mean and the true minimum and
                            // maximum, starting from the extreme values set above.
                            for (int i = 0; i < tdrTrace.Trace.Data.Length; i++)
                            {
                                average += tdrTrace.Trace.Data[i];

                                if (tdrTrace.Trace.Data[i] > tdrTrace.Trace.YMax)
                                {
                                    tdrTrace.Trace.YMax = tdrTrace.Trace.Data[i];
                                }

                                if (tdrTrace.Trace.Data[i] < tdrTrace.Trace.YMin)
                                {
                                    tdrTrace.Trace.YMin = tdrTrace.Trace.Data[i];
                                }

                                memLastCursorX = cursorX;
                                cursorX = tdrTrace.Trace.Data[i];
                                position++;
                            }

                            tdrTrace.Trace.Events = tmpList.ToArray();

                            foreach (var item in tdrTrace.Trace.Events)
                            {
                                // A null Event matches none of the names below, as in the other branch.
                                if (item.Event?.ToLower() == "EOC".ToLower())
                                {
                                    item.IsEOC = true;
                                }

                                if (item.Event?.ToLower() == "CURSOR".ToLower())
                                {
                                    item.IsCursor = true;
                                }

                                if (item.Event?.ToLower() == "BOC".ToLower())
                                {
                                    item.IsBOC = true;
                                }

                                //set to visible
                                item.IsVisible = true;
                            }

                            tdrTrace.Trace.Width = tdrTrace.Trace.XMax - tdrTrace.Trace.XMin;
                            // Center here is the mean of the samples. For Data [2, 4, 9]: Center
                            // 5, height max(9−5, 5−2) = 4, so YMin 1, YMax 9 and Height 8.
                            tdrTrace.Trace.Center = average / tdrTrace.Trace.Data.Length;
                            var height = tdrTrace.Trace.YMax - tdrTrace.Trace.Center;

                            if (height < (tdrTrace.Trace.Center - tdrTrace.Trace.YMin))
                            {
                                height = tdrTrace.Trace.Center - tdrTrace.Trace.YMin;
                            }

                            tdrTrace.Trace.YMin = tdrTrace.Trace.Center - height;
                            tdrTrace.Trace.YMax = tdrTrace.Trace.Center + height;
                            tdrTrace.Trace.Height = (tdrTrace.Trace.YMax - tdrTrace.Trace.YMin);

                            UpdateTraceEventReferences(tdrTrace);
                            return tdrTrace;
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Any failure while parsing or preparing is recorded under a fixed title with the
                // exception message, then control falls through to the null return.
                LogDataModel errorLog = new LogDataModel
                {
                    LogTitle = "Load Trace Error",
                    LogDate = System.DateTime.Now,
                    Logs = new List<Logs>
                    {
                        new Logs { Key = "Status:", Value = "Failed", StatusId = 401 },
                        new Logs { Key = "Exception:", Value = exception.Message, StatusId = 401 },
                    }
                };

                LogUtil.AddLog(errorLog);
            }

            return null;
        }

        /// <summary>
        /// Points each event at its owning trace so event code can reach trace data; it throws if
        /// Events is null.
        /// </summary>
        public static void UpdateTraceEventReferences(TdrTrace trace)
        {
            foreach (var te in trace.Trace.Events)
            {
                te.Trace = trace;
            }
        }

        /// <summary>
        /// Relinks events for every trace in TraceManager.Current.Traces, for example after those
        /// traces are replaced or reordered.
        /// </summary>
        public static void UpdateAllTraceEventReferences()
        {
            foreach (var trace in TraceManager.Current.Traces)
            {
                UpdateTraceEventReferences(trace);
            }
        }

        /// <summary>
        /// Builds both axes from the same viewport and label count; a null title makes each axis
        /// choose its default.
        /// </summary>
        public static Axes GetAxes(Viewport viewport, int labelCount)
        {
            var xAxis = new Axis(Axis.AxisType.X, null, viewport, labelCount);
            var yAxis = new Axis(Axis.AxisType.Y, null, viewport, labelCount);

            return new Axes { XAxis = xAxis, YAxis = yAxis };
        }

        /// <summary>
        /// Pairs the two axes built together by GetAxes.
        /// </summary>
        public struct Axes
        {
            public Axis XAxis { get; set; }
            public Axis YAxis { get; set; }
        }

        /// <summary>
        /// One axis label: its text and the pixel position computed by the viewport.
        /// </summary>
        public struct AxisText
        {
            public string Text { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
        }

        /// <summary>
        /// Computes evenly spaced axis labels in the units of the viewport and their pixel
        /// positions.
        /// </summary>
        public class Axis
        {
            public enum AxisType
            {
                X,
                Y,
            }

            public string Title { get; private set; }
            public AxisType Type { get; private set; }
            public Viewport TheViewport { get; private set; }
            /// <summary>
            /// An instance field, set before the constructor body runs, so the Y-axis default below
            /// can use it.
            /// </summary>
            public readonly string DefaultYAxisTitle = Common.Localizations.AppResources.dB;
            public List<AxisText> Labels { get; } = new List<AxisText> { };

            public Axis(AxisType type, string title, Viewport viewport, int labelCount)
            {
                Type = type;
                TheViewport = viewport;
                // The X title includes the unit name and the Vp text from Viewport.UnitsName.
                Title = title ?? (type == AxisType.X ? Viewport.UnitsName : DefaultYAxisTitle);

                double maxTime = viewport.MaxUnits;
                double minTime = viewport.MinUnits;

                if (type == AxisType.X)
                {
                    // For units 0 to 100 and labelCount 5, tickSize is 20 and labels fall at 0,
                    // 20, 40, 60 and 80; the maximum itself gets no label. A labelCount of 0
                    // leaves Labels empty.
                    var tickSize = (maxTime - minTime) / labelCount;
                    // The tick spacing is also stored in app preferences under "TickSize" each
                    // time an X axis is built.
                    Preferences.Set("TickSize", tickSize);

                    for (int i = 0; i < labelCount; i++)
                    {
                        double pointX, pointY;

                        var value = (i * tickSize) + minTime;
                        // X labels are placed at the trace minimum Y, so they line up along the
                        // bottom of the data range.
                        TheViewport.GetPointXYForUnits(
                            null,
                            value, TraceManager.Current.YMin, out pointX, out pointY);
                        Labels.Add(new AxisText { Text = value.ToString("N0"), X = pointX, Y = pointY });
                    }
                }
                else if (type == AxisType.Y)
                {
                    // Spacing comes from the visible dB span, but the first value starts at the
                    // trace YMin rather than at MinDb.
                    double tickSize = (viewport.MaxDb - viewport.MinDb) / labelCount;

                    for (int i = 0; i < labelCount; i++)
                    {
                        double pointX, pointY;
                        var value = (i * tickSize) +  TraceManager.Current.YMin;
                        // Y labels sit at the left edge of the visible window, minTime units.
                        TheViewport.GetPointXYForUnits(
                            null, 
                            minTime, value, out pointX, out pointY);
                        Labels.Add(new AxisText { Text = value.ToString("N0"), X = pointX, Y = pointY });
                    }
                }
            }
        }

        /// <summary>
        /// Turns the scale and translation values held on an IViewportable into pixel rates and a
        /// visible time and dB window for one drawing rectangle.
        /// </summary>
        public class Viewport
        {
            public enum ViewportUnits
            {
                Nanoseconds,
                Metres,
                Feet,
            }

            public IViewportable TheViewport { get; private set; }
            public Rectangle Rect { get;  private set; }

            public double MaxTime { get;  private set; }
            public double MaxDb { get;  private set; }
            /// <summary>
            /// Speed converts nanoseconds into the chosen distance units, so MaxUnits and MinUnits
            /// follow Units.
            /// </summary>
            public double MaxUnits => Speed * MaxTime;
            public double MinTime { get; private set; }
            public double MinDb { get;  private set; }
            public double MinUnits => Speed * MinTime;
            /// <summary>
            /// Static, so every Viewport shares the units of the most recently constructed one, and
            /// Speed, UnitsName and UnitsAbbreviation all read this value.
            /// </summary>
            public static ViewportUnits Units { get; private set; }
            public static string UnitsName
            {
                get
                {
                    string result = Common.Localizations.AppResources.Nanoseconds;

                    switch (Units)
                    {
                        case ViewportUnits.Metres:
                            result = Common.Localizations.AppResources.Metres;
                            break;
                        case ViewportUnits.Feet:
                            result = Common.Localizations.AppResources.Feet;
                            break;
                    }

                    // The velocity text is appended for every unit choice, nanoseconds included.
                    result += $"  ({Common.Localizations.AppResources.Vp}: {TraceManager.DisplayVp} {TraceManager.VpUnit})";

                    return result;
                }
            }

            public static string UnitsAbbreviation
            {
                get
                {
                    switch (Units)
                    {
                        case ViewportUnits.Metres:
                            return Common.Localizations.AppResources.m;
                        case ViewportUnits.Feet:
                            return Common.Localizations.AppResources.ft;
                    }

                    return Common.Localizations.AppResources.ns;
                }
            }

            /// <summary>
            /// The constructor writes PelsPerNs and PelsPerDb back into the IViewportable, so later
            /// calls through TheViewport see the new rates.
            /// </summary>
            public Viewport(IViewportable viewport, Rectangle rect, ViewportUnits units)
            {
                TheViewport = viewport;
                Rect = rect;
                Units = units;

                // Pixels per ns equal the rect width over the trace width, times the scale: an 800
                // px rect over 400 ns at scale 2 gives 4.
                viewport.PelsPerNs = ((Rect.Width / TraceManager.Current.Width) * TheViewport.TheScaleTime);
                viewport.PelsPerDb = ((Rect.Height / TraceManager.Current.Height) * TheViewport.TheScaleDb);

                // Inverse of the x mapping: with Rect.X 0, Width 800, PelsPerNs 4, translation −50
                // and XMin 0, MaxTime is 250 and MinTime is 50. These bounds are computed once
                // here and are not updated when the scale or translation changes later.
                MaxTime = (Rect.X + Rect.Width) / TheViewport.PelsPerNs -
                            TheViewport.TheTranslationTime +
                            TraceManager.Current.XMin;
                MaxDb = (Rect.Y + Rect.Height + 1) / TheViewport.PelsPerDb -
                            TheViewport.TheTranslationDb +
                            TraceManager.Current.YMin;

                MinTime = Rect.X / TheViewport.PelsPerNs -
                            TheViewport.TheTranslationTime +
                            TraceManager.Current.XMin;
                MinDb = (Rect.Y + 1) / TheViewport.PelsPerDb -
                            TheViewport.TheTranslationDb +
                            TraceManager.Current.YMin;
            }

            public static double Speed
            {
                get
                {
                    switch (Units)
                    {
                        case ViewportUnits.Metres:
                            // Vp appears nullable: a null Vp makes the product null and falls back
                            // to 1.0, which treats one ns as one unit.
                            return (TraceManager.VP_CONST_NSEC_TO_METER * TraceManager.Vp) ?? 1.0;
                        case ViewportUnits.Feet:
                            return (TraceManager.VP_CONST_NSEC_TO_FEET * TraceManager.Vp) ?? 1.0;
                    }
                    return 1;
                }
            }

            private bool dBForTime(Trace trace, double time, out double dB)
            {
                // Maps a time to a fractional sample index: XMin 0, Width 100 and 10 samples put
                // time 25 at index 2.5.
                double indexD = (time - trace.XMin) * trace.Data.Length / trace.Width;
                // The last sample has no right neighbour to interpolate with, so indexes at or
                // past Length − 1 fail with dB 0, as do negative ones.
                if (indexD < 0 || indexD >= trace.Data.Length - 1)
                {
                    dB = 0;
                    return false;
                }
                double value1 = trace.Data[(int)indexD];
                double value2 = trace.Data[(int)indexD + 1];
                // Linear interpolation: at index 2.5 the result is halfway between Data[2] and
                // Data[3].
                dB = (value2 - value1) * (indexD - (int)indexD) + value1;
                return true;
            }

            /// <summary>
            /// Same interpolation as the Trace overload, reading the samples through
            /// TdrTrace.Trace.
            /// </summary>
            private bool dBForTime(TdrTrace trace, double time, out double dB)
            {
                double indexD = (time - trace.Trace.XMin) * trace.Trace.Data.Length / trace.Trace.Width;
                if (indexD < 0 || indexD >= trace.Trace.Data.Length - 1)
                {
                    dB = 0;
                    return false;
                }

                double value1 = trace.Trace.Data[(int)indexD];
                double value2 = trace.Trace.Data[(int)indexD + 1];
                dB = (value2 - value1) * (indexD - (int)indexD) + value1;
                return true;
            }

            public void GetPointXYForTime(double time, double db, out double x, out double y)
            {
                GetPointXYForTime(null, time, db, out x, out y);
            }

            public void GetPointXYForTime(TdrTrace trace, double time, double db, out double x, out double y)
            {
                // Coordinates are taken relative to the origin of the current trace before
                // translation and scale are applied.
                time -= TraceManager.Current.XMin;
                db -= TraceManager.Current.YMin;
                x = (time + TheViewport.TheTranslationTime) * TheViewport.PelsPerNs;
                // Pixel rows grow downward, so the dB value is flipped against Rect.Height − 1 to
                // put higher values nearer the top.
                y = Rect.Height - 1 - ((db + TheViewport.TheTranslationDb) * TheViewport.PelsPerDb);
            }

            public void GetPointXYForUnits(TdrTrace trace, double units, double db, out double x, out double y)
            {
                // Units are divided by Speed to get back to time, so in nanosecond mode the value
                // passes through unchanged.
                double time = units / Speed;
                GetPointXYForTime(trace, time, db, out x, out y);
            }

            public bool GetYForXForTime(Trace trace, double x, out double y, out double time,
                out double dB)
            {
                y = 0;
                // Reverses the x mapping, adding the translation of the trace itself and the
                // minimum time of the viewport to find the time under pixel x.
                time = x / TheViewport.PelsPerNs -
                            TheViewport.TheTranslationTime -
                            trace.TheTranslationTime +
                            TheViewport.TheMinTime;
                if (!dBForTime(trace, time, out dB))
                {
                    return false;
                }

                // Traces that allow dB translation are drawn from the bottom edge; the others are
                // centered on their own Center at mid-height.
                if (trace.AllowTranslationDb)
                {
                    y = Rect.Height - ((dB + TheViewport.TheTranslationDb) * TheViewport.PelsPerDb);
                }
                else
                {
                    y = (Rect.Height / 2) - ((dB - trace.Center) * TheViewport.PelsPerDb);
                }

                return true;
            }

            public bool GetYForXForTime(TdrTrace trace, double x, out double y, out double time,
                out double dB)
            {
                y = 0;

                // A NaN translation is reset to 0 on the shared IViewportable itself, so the fix
                // lasts beyond this call.
                if (double.IsNaN(TheViewport.TheTranslationTime))
                {
                    TheViewport.TheTranslationTime = 0;
                }

                time = (x / TheViewport.PelsPerNs) -
                            TheViewport.TheTranslationTime -
                            trace.TheTranslationTime +
                            TheViewport.TheMinTime;

                if (!dBForTime(trace, time, out dB))
                {
                    return false;
                }

                if (trace.AllowTranslationDb)
                {
                    y = Rect.Height - ((dB + TheViewport.TheTranslationDb) * TheViewport.PelsPerDb);
                }
                else
                {
                    y = (Rect.Height / 2) - ((dB - trace.Trace.Center) * TheViewport.PelsPerDb);
                }

                return true;
            }

            /// <summary>
            /// Shifts translation after a zoom so the value under the scale center stays on the
            /// same pixel. It reads TheViewport.PelsPerNs and PelsPerDb as the new rates, so those
            /// must already reflect the new scale, while the old rates are rebuilt from the scale
            /// factors passed in.
            /// </summary>
            public void TranslateByDeltaScale(double oldScaleTime, double oldScaleDb,
                    double scaleCenterX, double scaleCenterY)
            {
                // When translation on an axis is locked, the zoom pivots on the middle of the rect
                // instead of the touch point.
                if (!TheViewport.AllowTranslationTime)
                {
                    scaleCenterX = Rect.Width / 2;
                }
                if (!TheViewport.AllowTranslationDb)
                {
                    scaleCenterY = Rect.Height / 2;
                }

                double oldPelsPerNs = ((Rect.Width / TraceManager.Current.Width) * oldScaleTime);
                double oldPelsPerDb = ((Rect.Height / TraceManager.Current.Height) * oldScaleDb);

                // The dB value under the scale center at the old scale, using the same flipped y
                // mapping as GetPointXYForTime.
                double oldDbValueAtScaleCenter = (Rect.Height - 1 - scaleCenterY) / oldPelsPerDb +
                                                        TheViewport.TheTranslationDb + TraceManager.Current.YMin;
                double oldTimeValueAtScaleCenter = scaleCenterX / oldPelsPerNs - TheViewport.TheTranslationTime +
                                                                TheViewport.TheTranslationTime;

                // Where that same dB value would be drawn at the new scale; the difference from
                // scaleCenterY is the correction applied to the translation.
                double newPointYForOldDbValue = Rect.Height - ((oldDbValueAtScaleCenter + TheViewport.TheTranslationDb)
                        * TheViewport.PelsPerDb) - 1;

                // Each axis moves only when its scaling is allowed.
                if (TheViewport.AllowScaleTime)
                {
                    TheViewport.TheTranslationTime +=
                            (scaleCenterX - (oldTimeValueAtScaleCenter * TheViewport.PelsPerNs)) / TheViewport.PelsPerNs;
                }

                if (TheViewport.AllowScaleDb)
                {
                    TheViewport.TheTranslationDb += (scaleCenterY - newPointYForOldDbValue) / TheViewport.PelsPerDb;
                }
            }
        }

        /// <summary>
        /// Formats an event position for display: in metres or feet the time is multiplied by the
        /// conversion constant and the Vp of the cable, otherwise it is shown in ns. This reads
        /// TraceManager.Units, not Viewport.Units.
        /// </summary>
        public static string GetEventUnitString(TdrTrace trace, double time)
        {
            switch (TraceManager.Units)
            {
                case Viewport.ViewportUnits.Metres:
                    return $"{(time * TraceManager.VP_CONST_NSEC_TO_METER) * trace.Cable.Vp:0.00} {Common.Localizations.AppResources.m}";
                case Viewport.ViewportUnits.Feet:
                    return $"{(time * TraceManager.VP_CONST_NSEC_TO_FEET) * trace.Cable.Vp:0.0} {Common.Localizations.AppResources.ft}";
            }

            return $"{time:0.0} {Common.Localizations.AppResources.ns}";
        }

        /// <summary>
        /// Null gives an empty string; otherwise three decimals, so 0.6666 shows as 0.667 with the
        /// separator of the current culture.
        /// </summary>
        public static string FormatVp(double? vp) =>
            vp?.ToString("0.000") ?? string.Empty;

        /// <summary>
        /// Null gives an empty string; otherwise two decimals.
        /// </summary>
        public static string FormatTime(double? time) =>
            time?.ToString("0.00") ?? string.Empty;

        /// <summary>
        /// Picks which trace a graph should show. Non-IsCs220 traces pass through unchanged. With a
        /// zoom graph, a single acquisition gives OverView and multiple acquisitions give the
        /// trace. Without a zoom graph, a single acquisition gives the trace. Only the remaining
        /// case, no zoom graph with multiple acquisitions, searches the traces list.
        /// </summary>
        public static Trace ScopedData(Views.GraphPage ZoomGraph,
            bool IsMultiAcquisition, double? xMin, double? xMax, Trace trace, List<Trace> traces, Trace OverView)
        {
            if (!trace.IsCs220)
            {
                return trace;
            }

            //Scoped OverView
            if (ZoomGraph != null && IsMultiAcquisition == false)
            {
                return OverView;
            }

            //Scoped traces where each trace is 4k
            if (ZoomGraph != null && IsMultiAcquisition)
            {
                return trace;
            }

            //Scoped to detail 4k is not Multi, Multi handled previously
            if (ZoomGraph == null && IsMultiAcquisition == false)
            {
                return trace;
            }

            //Init Trace
            var TargetTrace = new Trace();

            //Scoped Detail
            if (xMin != null && xMax != null)
            {
                if (traces != null && traces.Count > 1)
                {
                    TargetTrace = trace;
                    // The first trace whose X range covers the whole requested span wins; if none
                    // does, the passed trace stays selected.
                    foreach (var tr in traces)
                    {
                        //Search for the target trace
                        if (tr.XMin <= xMin && tr.XMax >= xMax)
                        {
                            TargetTrace = tr;
                            break;
                        }
                    }
                }
            }

            return TargetTrace;
        }

        /// <summary>
        /// Pulls the detail view back inside the trace. Scale is held at 1 or above, and the
        /// translation is shifted so the window edges meet XMin or XMax. It uses the MinTime and
        /// MaxTime captured when the viewport was built, and it does not recompute PelsPerNs after
        /// changing the scale.
        /// </summary>
        public static void SnapZoomAndOverview(Viewport detailViewport)
        {
            // Zoom check
            if (detailViewport.TheViewport.TheScaleTime < 1)
            {
                detailViewport.TheViewport.TheScaleTime = 1;
            }

            // out of bounds check
            if (detailViewport.MinTime < TraceManager.Current.XMin)
            {
                // MinTime falls as the translation rises, so adding the negative gap lowers the
                // translation and moves MinTime up to XMin.
                detailViewport.TheViewport.TheTranslationTime += detailViewport.MinTime - TraceManager.Current.XMin;
            }

            if (detailViewport.MaxTime > TraceManager.Current.XMax)
            {
                // Adding the positive overshoot raises the translation and moves MaxTime down to
                // XMax.
                detailViewport.TheViewport.TheTranslationTime += detailViewport.MaxTime - TraceManager.Current.XMax;
            }

            // avoid black space
            if (detailViewport.TheViewport.TheTranslationTime > 0)
            {
                detailViewport.TheViewport.TheTranslationTime = 0;
            }
        }
    }
}

/*
 * Keeps the single shared set of loaded traces, their combined extents, the selected and info
 * traces, and the pan and zoom of trace viewports. Adding or removing a trace or an event ends in
 * UpdateExtents. UpdateExtents recomputes the bounds from every trace, records them as the
 * original bounds, publishes TraceManagerChangedEvent through the static EventAggregator when one
 * is set, and repairs the selection. Display settings are static properties backed by
 * Xamarin.Essentials Preferences. The VP helpers check VP values and convert them between the
 * m/µs, f/µs and plain decimal forms.
 */
using Fenberio.TraceViewer.Events;
using Fenberio.TraceViewer.Interfaces;
using static Fenberio.TraceViewer.Utilities.TraceUtil;

using Newtonsoft.Json;

using Prism.Mvvm;
using Prism.Events;

using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Essentials;
using Xamarin.Forms;

using Color = System.Drawing.Color;
using Environment = System.Environment;
using ViewportUnits = Fenberio.TraceViewer.Utilities.TraceUtil.Viewport.ViewportUnits;


namespace Fenberio.TraceViewer.Models
{
	public class TraceManager : BindableBase
    {
        #region Static Constants.
        private const string MODE_DECIMAL = "Decimal";

        private const string SETTING_UNITS = "Units";
        private const string SETTING_XLABELCOUNT = "XLabelCount";
        private const int DEFAULT_XLABEL_COUNT = 10;
        private const string SETTING_SHOWGRIDLINES = "ShowGridlines";
        private const bool DEFAULT_SETTING_SHOWGRIDLINES = true;
        private const string SETTING_ISTRACELISTEXPANDED = "IsTraceListExpanded";
        private const bool DEFAULT_SETTING_ISTRACELISTEXPANDED = false;

        /// <summary>
        /// Accepted range for a VP in its plain decimal form, checked by IsVpValid.
        /// </summary>
        private const double VP_MIN = 0.001;
        private const double VP_MAX = 1.0;
        private const string VP_INPUT_UNIT_METRIC = "m/µs";
        private const string VP_INPUT_UNIT_IMPERIAL = "f/µs";
        /// <summary>
        /// ConvertVp divides by these when converting from the per-microsecond input units. When
        /// converting back, it multiplies by the NSEC_TO constants times TIME_SCALE_PICO_TO_NANO.
        /// </summary>
        private const double VP_CONST_METER_TO_NSEC = 299.79246854782104;
        private const double VP_CONST_FEET_TO_NSEC = 983.5709929466248;
        internal const double VP_CONST_NSEC_TO_METER = 0.29979246854782104;
        internal const double VP_CONST_NSEC_TO_FEET = 0.9835709929466248;
        private const double TIME_SCALE_PICO_TO_NANO = 1000.0;

        /// <summary>
        /// Upper bound for TheScaleTime and TheScaleDb in ScaleViewportByDeltaScale.
        /// </summary>
        private static readonly double MaxScale = 50.0;
        /// <summary>
        /// Caps how far zooming out can widen the shared X range, as a multiple of OriginalWidth.
        /// </summary>
        private static readonly double MaxWidthFactor = 1.05f;

        /// <summary>
        /// Bounds for a TdrTrace's TheTranslationTime when it is dragged by a delta in
        /// TranslateViewport.
        /// </summary>
        public static readonly double MinTimeAdjust = -5.0;
        public static readonly double MaxTimeAdjust = 5.0;
        public static readonly double ZeroTime = 0.0;
        public static readonly double TimeAdjustIncrement = 0.10f;
        public static readonly double TranslateStepTolerance = 0.001f;

        /// <summary>
        /// Current VP unit, starting in the plain decimal mode.
        /// </summary>
        public static string VpUnit { get; set; } = MODE_DECIMAL;
        #endregion

        #region Static data.
        /// <summary>
        /// The one instance, created lazily by Current; the constructor is private, so no other
        /// instance can be made.
        /// </summary>
        private static TraceManager _Current = null;

        /// <summary>
        /// Cached Units setting, null until it is first read from Preferences or set.
        /// </summary>
        private static ViewportUnits? _Units = null;            

        private static int? _XLabelCount = null;

        /// <summary>
        /// Read from Application resources when the class is first initialized, so these keys must
        /// be present by then. SetTraceColors cycles through the nine entries.
        /// </summary>
        static Color[] TraceColors = new Color[]
        {
            (Color)(Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["TraceColorPurple"],
            (Color)(Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["TraceColorDarkPurple"],
            (Color)(Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["TraceColorRaddish"],
            (Color)(Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["TraceColorLightBlue"],
            (Color)(Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["TraceColorLightBrown"],
            (Color)(Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["TraceColorMediumBlue"],
            (Color)(Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["TraceColorGreen"],
            (Color)(Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["TraceColorBrown"],
            (Color)(Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["TraceColorPeach"],
        };

        static Color[] eventColors = new Color[]
        {
            Color.FromArgb(255, 209, 242, 235),
            Color.FromArgb(255, 252, 243, 207),
            Color.FromArgb(255, 246, 221, 204),
            Color.FromArgb(255, 229, 232, 232),
            Color.FromArgb(255, 171, 178, 185),
            Color.FromArgb(255, 212, 230, 241),
            Color.FromArgb(255, 235, 222, 240),
            Color.FromArgb(255, 242, 215, 213),
        };

        private TdrTrace _SelectedTrace;
        private TdrTrace _InfoTrace;
        #endregion

        private TraceManager()
        {
        }

        #region Public Members
        /// <summary>
        /// Shared VP value, null until assigned.
        /// </summary>
        public static double? Vp { get; set; }
        public static string DisplayVp { get; set; }

        /// <summary>
        /// Trace list bound to the UI; the setter is private and the collection instance is only
        /// created here.
        /// </summary>
        public ObservableCollection<TdrTrace> Traces { get; private set; } = new ObservableCollection<TdrTrace>();

        /// <summary>
        /// Combined bounds of all traces, recomputed by UpdateExtents and widened by zooming out.
        /// </summary>
        public double XMin { get; set; }
        public double XMax { get; set; }
        public double YMin { get; set; }
        public double YMax { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// Bounds as last computed from the trace data alone, before the event extension and any
        /// zoom; OriginalWidth caps zoom-out.
        /// </summary>
        public double OriginalXMin { get; set; }
        public double OriginalXMax { get; set; }
        public double OriginalYMin { get; set; }
        public double OriginalYMax { get; set; }
        public double OriginalWidth { get; set; }
        public double OriginalHeight { get; set; }

        /// <summary>
        /// True only after an UpdateExtents call that saw at least one trace. With no traces, the
        /// min and max fields keep their sentinel start values.
        /// </summary>
        public bool ExtentsUpdated { private set; get; }

        public TdrTrace SelectedTrace
        {
            set
            {
                SetProperty(ref _SelectedTrace, value);
            }
            get
            {
                return _SelectedTrace;
            }
        }
        public TdrTrace InfoTrace
        {
            set
            {
                SetProperty(ref _InfoTrace, value);
            }
            get
            {
                return _InfoTrace;
            }
        }

        public static IEventAggregator EventAggregator { get; set; }

        /// <summary>
        /// Creates the manager on first access and returns the same instance afterwards.
        /// </summary>
        public static TraceManager Current
        {
            get
            {
                if (_Current == null)
                {
                    _Current = new TraceManager();
                }
                return _Current;
            }
        }

        /// <summary>
        /// An unrecognized stored string leaves the cache null, so the enum's zero value is
        /// returned and Preferences is read again on the next get. The setter caches the value and
        /// stores the enum name, which the switch reads back.
        /// </summary>
        public static ViewportUnits Units
        {
            get
            {
                if (_Units == null)
                {
                    string units = Preferences.Get(SETTING_UNITS, ViewportUnits.Nanoseconds.ToString());
                    switch (units)
                    {
                        case "Nanoseconds":
                            _Units = ViewportUnits.Nanoseconds;
                            break;
                        case "Metres":
                            _Units = ViewportUnits.Metres;
                            break;
                        case "Feet":
                            _Units = ViewportUnits.Feet;
                            break;
                    }
                }
                return _Units.GetValueOrDefault();
            }
            set
            {
                _Units = value;

                // Save settings.
                Preferences.Set(SETTING_UNITS, _Units.ToString());
            }
        }

        /// <summary>
        /// Read from Preferences once and then cached; falls back to 10 when nothing is stored.
        /// </summary>
        public static int XLabelCount
        {
            get
            {
                if (_XLabelCount == null)
                {
                    _XLabelCount = Preferences.Get(SETTING_XLABELCOUNT, DEFAULT_XLABEL_COUNT);
                }
                return _XLabelCount ?? DEFAULT_XLABEL_COUNT;
            }
            set
            {
                _XLabelCount = value;

                // Save settings.
                Preferences.Set(SETTING_XLABELCOUNT, _XLabelCount.Value);
            }
        }

        /// <summary>
        /// Not cached: every get and set goes straight to Preferences, as IsTraceListExpanded also
        /// does.
        /// </summary>
        public static bool ShowGridlines
        {
            get
            {
                return Preferences.Get(SETTING_SHOWGRIDLINES, DEFAULT_SETTING_SHOWGRIDLINES);
            }
            set
            {
                Preferences.Set(SETTING_SHOWGRIDLINES, value);
            }
        }

        public static bool IsTraceListExpanded
        {
            get
            {
                return Preferences.Get(SETTING_ISTRACELISTEXPANDED, DEFAULT_SETTING_ISTRACELISTEXPANDED);
            }
            set
            {
                Preferences.Set(SETTING_ISTRACELISTEXPANDED, value);
            }
        }
        #endregion

        public void AddTrace(TdrTrace trace)
        {
            Traces.Add(trace);
            UpdateExtents(trace);
        }

        /// <summary>
        /// Recomputes extents even when the trace was not in the list.
        /// </summary>
        public void RemoveTrace(TdrTrace trace)
        {
            if (Traces.Contains(trace))
            {
                Traces.Remove(trace);
            }
            UpdateExtents(trace);
        }

        /// <summary>
        /// Does nothing when there is no selected trace or it has no event array. Otherwise the
        /// array is copied, extended, re-sorted and renumbered, then written back. After that, the
        /// trace's color is copied onto every event and the extents are refreshed.
        /// </summary>
        public void AddEventToSelectedTrace(TraceEvent traceEvent)
        {
            if ((SelectedTrace?.Trace?.Events) != null)
            {
                List<TraceEvent> events = new List<TraceEvent>(SelectedTrace.Trace.Events);
                events.Add(traceEvent);
                OrderEvents(SelectedTrace, ref events);
                SelectedTrace.Trace.Events = events.ToArray();
                SetEventColors(SelectedTrace.Trace);
                UpdateExtents(SelectedTrace);
            }
        }

        /// <summary>
        /// Sorts by adjusted time and assigns 1-based Index values in that order. For example,
        /// events at 7, 2 and 5 get indexes 3, 1 and 2. The list is passed by ref because sorting
        /// replaces it with a new list.
        /// </summary>
        public static void OrderEvents(TdrTrace trace, ref List<TraceEvent> traceEvents)
        {
            traceEvents = traceEvents.OrderBy(o => o.TimeToEventAdjusted).ToList();

            int index = 0;
            foreach (var traceEvent in traceEvents)
            {
                index++;
                traceEvent.Index = index;
            }
        }


        /// <summary>
        /// Removes the event from the first trace whose array contains it, rewrites that array and
        /// refreshes extents. The search stops after a match, and nothing happens if no trace holds
        /// the event.
        /// </summary>
        public void RemoveTraceEvent(TraceEvent traceEvent)
        {
            foreach (TdrTrace trace in Traces)
            {
                if ((trace?.Trace?.Events) != null)
                {
                    List<TraceEvent> events = new List<TraceEvent>(trace.Trace.Events);
                    if (events.Contains(traceEvent))
                    {
                        events.Remove(traceEvent);
                        trace.Trace.Events = events.ToArray();
                        UpdateExtents(trace);
                        return;
                    }
                }
            }

        }

        /// <summary>
        /// Sets absolute offsets from pixel positions, converting with the viewport's pixels per
        /// unit and clamping them to zero or below. For example, x -50 at 10 pels per ns gives -5,
        /// while x 30 would give 3 and so becomes 0.
        /// </summary>
        public void TranslateViewport(IViewportable viewportable, double x, double y)
        {
            if (viewportable.AllowTranslationTime)
            {
                viewportable.TheTranslationTime = x / viewportable.PelsPerNs;
                if (viewportable.TheTranslationTime > ZeroTime)
                {
                    viewportable.TheTranslationTime = 0;
                }
            }
            if (viewportable.AllowTranslationDb)
            {
                viewportable.TheTranslationDb = y / viewportable.PelsPerDb;
                if (viewportable.TheTranslationDb > ZeroTime)
                {
                    viewportable.TheTranslationDb = 0;
                }
            }
        }

        /// <summary>
        /// Adds pixel deltas to the offsets, then rewrites deltaX and deltaY to the pixels actually
        /// applied after clamping.
        /// </summary>
        public void TranslateViewport(IViewportable viewportable, ref double deltaX, ref double deltaY)
        {
            if (viewportable.AllowTranslationTime)
            {
                viewportable.TheTranslationTime += (deltaX / viewportable.PelsPerNs);
                if (viewportable is TdrTrace)
                {
                    // A TdrTrace may shift either way within MinTimeAdjust..MaxTimeAdjust. For
                    // example, offset 4.5 plus deltaX 20 at 10 pels per ns gives 6.5. That is
                    // clamped to 5, and deltaX becomes 20 + (5 - 6.5) * 10 = 5.
                    if (viewportable.TheTranslationTime < MinTimeAdjust)
					{
                        deltaX += ((MinTimeAdjust - viewportable.TheTranslationTime) * viewportable.PelsPerNs);
                        viewportable.TheTranslationTime = MinTimeAdjust;                    
                    }
                    else if (viewportable.TheTranslationTime > MaxTimeAdjust)
                    {
                        deltaX += ((MaxTimeAdjust - viewportable.TheTranslationTime) * viewportable.PelsPerNs);
                        viewportable.TheTranslationTime = MaxTimeAdjust;
                    }
                }
                else
				{
                    // Other viewportables cannot pan past zero; the overshoot in pixels is taken
                    // off deltaX.
                    if (viewportable.TheTranslationTime > ZeroTime)
                    {
                        deltaX -= viewportable.TheTranslationTime * viewportable.PelsPerNs;
                        viewportable.TheTranslationTime = 0;
                    }
                }
            }
            
            if (viewportable.AllowTranslationDb)
            {
                viewportable.TheTranslationDb += (deltaY / viewportable.PelsPerDb);                
                // The dB offset is clamped at zero for every viewportable type, with deltaY
                // trimmed by the same overshoot.
                if (viewportable.TheTranslationDb > ZeroTime)
                {
                    deltaY -= (viewportable.TheTranslationDb * viewportable.PelsPerDb);
                    viewportable.TheTranslationDb = 0;
                }
            }
        }

        /// <summary>
        /// Applies one zoom step to every trace. The shared XMax, Width, YMax and Height can grow
        /// once per trace during a single call.
        /// </summary>
        public void ScaleByDeltaScale(Xamarin.Forms.Rectangle rect, double deltaScale, double scaleCenterX, double scaleCenterY)
        {
            foreach (TdrTrace trace in Traces)
            {
                ScaleViewportByDeltaScale(trace, rect, deltaScale, scaleCenterX, scaleCenterY);
            }
        }

        /// <summary>
        /// Multiplies the viewport's scales by deltaScale and clamps them to the range 1 to
        /// MaxScale.
        /// </summary>
        public void ScaleViewportByDeltaScale(IViewportable viewportable, Xamarin.Forms.Rectangle rect, double deltaScale, double scaleCenterX, double scaleCenterY)
        {
            double oldScaleTime = viewportable.TheScaleTime;
            double oldScaleDb = viewportable.TheScaleDb;

            if (viewportable.AllowScaleTime)
            {
                viewportable.TheScaleTime *= deltaScale;

                // Zooming out below scale 1 widens the shared range instead. For example, Width
                // 100 and scale 0.8 add 20 to XMax, but with OriginalWidth 100 the width is capped
                // at 105 and XMax is reset to XMin + 105.
                if (viewportable.TheScaleTime < 1)
                {
                    XMax += (Width * (1.0 - viewportable.TheScaleTime));
                    Width = XMax - XMin;
                    if (Width > OriginalWidth * MaxWidthFactor)
                    {
                        Width = OriginalWidth * MaxWidthFactor;
                        XMax = XMin + Width;
                    }
                    viewportable.TheScaleTime = 1.0;
                }
                else if (viewportable.TheScaleTime > MaxScale)
                {
                    viewportable.TheScaleTime = MaxScale;
                }
            }

            if (viewportable.AllowScaleDb)
            {
                viewportable.TheScaleDb *= deltaScale;
                if (viewportable.TheScaleDb < 1)
                {
                    // Same widening for the dB axis, but Height has no cap.
                    YMax += (Height * (1.0 - viewportable.TheScaleDb));
                    Height = YMax - YMin;
                    viewportable.TheScaleDb = 1.0;
                }
                else if (viewportable.TheScaleDb > MaxScale)
                {
                    viewportable.TheScaleDb = MaxScale;
                }
            }

            // Created after the clamps, so it is built from the final scales, while the pre-change
            // scales saved at the top are passed alongside.
            Viewport viewport = new Viewport(viewportable, rect, Units);
            viewport.TranslateByDeltaScale(oldScaleTime, oldScaleDb, scaleCenterX, scaleCenterY);
        }

        /// <summary>
        /// Assigns palette colors by list position, wrapping around, so the tenth trace gets the
        /// first color again.
        /// </summary>
        public void SetTraceColors()
        {
            int traceColorIndex = 0;
            foreach (TdrTrace trace in Traces)
            {
                trace.Trace.TraceColor = TraceColors[traceColorIndex % TraceColors.Length];
                traceColorIndex++;
            }
        }

        /// <summary>
        /// Copies the trace's current color onto each of its events, so it must run after that
        /// color changes.
        /// </summary>
        public void SetEventColors(Trace trace)
        {
            foreach (TraceEvent traceEvent in trace.Events)
            {
                traceEvent.EventColor = trace.TraceColor;
            }
        }

        /// <summary>
        /// Rebuilds all extents from every trace; the argument only sets which trace is reported in
        /// the published event.
        /// </summary>
        public void UpdateExtents(TdrTrace updateTrace)
        {
            ExtentsUpdated = false;
            XMin = Double.MaxValue;
            XMax = Double.MinValue;
            YMin = Double.MaxValue;
            YMax = Double.MinValue;
            Width = Double.MinValue;
            Height = Double.MinValue;

            // The start values are MaxValue and MinValue, so the first trace always replaces them.
            foreach (TdrTrace trace in Traces)
            {
                if (trace.Trace.XMin < XMin)
                {
                    XMin = trace.Trace.XMin;
                }
                if (trace.Trace.XMax > XMax)
                {
                    XMax = trace.Trace.XMax;
                }
                if (trace.Trace.YMin < YMin)
                {
                    YMin = trace.Trace.YMin;
                }
                if (trace.Trace.YMax > YMax)
                {
                    YMax = trace.Trace.YMax;
                }
            }

            Width = XMax - XMin;
            Height = YMax - YMin;

            // Original bounds are taken before the event extension below, so events beyond the
            // data do not count toward the zoom-out cap.
            OriginalXMax = XMax;
            OriginalXMin = XMin;
            OriginalYMax = YMax;
            OriginalYMin = YMin;
            OriginalWidth = OriginalXMax - OriginalXMin;
            OriginalHeight = OriginalYMax - OriginalYMin;

            //
            // Look at trace events and see if the last event is after the extents.
            // Extending the XMax out to that event makes all the traces visible.
            //
            TraceEvent traceEventEOC = null;
            
            foreach (TdrTrace trace in Traces)
            {
                foreach (TraceEvent traceEvent in trace.Trace.Events)
                {
                        // Finds the event with the latest adjusted time across all traces; on a
                        // tie, the first one found is kept.
                        if (traceEventEOC == null || traceEventEOC.TimeToEventAdjusted < traceEvent.TimeToEventAdjusted)
                        {
                            traceEventEOC = traceEvent;
                        }
                }
            }

            if (traceEventEOC != null && traceEventEOC.TimeToEventAdjusted > XMax)
            {
                // Extend the overall viewport out to the last event.
                XMax = traceEventEOC.TimeToEventAdjusted;
                Width = XMax - XMin;
            }

            if (Traces.Count > 0)
            {
                ExtentsUpdated = true;
            }

            TraceManagerChangedEventData data = new TraceManagerChangedEventData
            {
                Trace = updateTrace
            };

            // Skipped when no EventAggregator has been assigned.
            EventAggregator?.GetEvent<TraceManagerChangedEvent>().Publish(data);

            // Keeps the current selection if it is still in the list. Otherwise it selects the
            // first trace, or null when the list is empty.
            TdrTrace first = null, selected = null;
            foreach (TdrTrace trace in Current.Traces)
            {
                if (first == null)
				{
                    first = trace;
                }
                if (Current.SelectedTrace == trace)
                {
                    selected = trace;
                    break;
                }
            }
            if (selected == null)
			{
                Current.SelectedTrace = first;
            }
        }

        #region VP related things
        /// <summary>
        /// Inclusive range check on the plain decimal form, from 0.001 to 1.0.
        /// </summary>
        public static bool IsVpValid(double VP)
        {
            return (VP >= VP_MIN && VP <= VP_MAX);
        }

        /// <summary>
        /// Converts through the plain decimal form. A from unit other than m/µs or f/µs is taken as
        /// already decimal, and a to unit other than those returns the decimal value. For example,
        /// 200 m/µs to f/µs gives 200 / 299.792 = 0.6671, then 0.6671 * 1000 * 0.98357 = 656.2.
        /// </summary>
        public static double ConvertVp(double VP, string FromVpUnit, string ToVpUnit)
        {
            if (FromVpUnit == VP_INPUT_UNIT_METRIC)
                VP /= VP_CONST_METER_TO_NSEC;
            else if (FromVpUnit == VP_INPUT_UNIT_IMPERIAL)
                VP /= VP_CONST_FEET_TO_NSEC;

            if (ToVpUnit == VP_INPUT_UNIT_METRIC)
                return VP * TIME_SCALE_PICO_TO_NANO * VP_CONST_NSEC_TO_METER;
            else if (ToVpUnit == VP_INPUT_UNIT_IMPERIAL)
                return VP * TIME_SCALE_PICO_TO_NANO * VP_CONST_NSEC_TO_FEET;

            return VP;
        }
        #endregion VP related things
    }
}

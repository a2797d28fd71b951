/*
 * Turns taps, double taps, pinches, pans, mouse clicks, drags and wheel input on a SkiaSharp
 * canvas into zoom and pan changes and user-defined trace events. Gesture handlers and OnTouch
 * share state: OnTouch records press and release positions and buttons, and the tap, double-tap
 * and pan handlers read them afterwards. A left press that lands on a user-defined event stores it
 * in LastDrag, later mouse moves or pan updates move that event, and release, wheel, pointer exit
 * or pan completion clears it. When ZoomGraph is set, taps, pinches, wheel and pans steer that
 * other container rather than this one. Viewport changes go through TraceManager.Current, and each
 * ends in the abstract UpdateViews so derived views redraw.
 */
using Common.DependencyServiceInterfaces;
using Fenberio.TraceViewer.Events;
using Fenberio.TraceViewer.Interfaces;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.Utilities;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Fenberio.TraceViewer.Views
{
    /// <summary>
    /// Abstract base class for viewable containers that can be gestured on
    /// </summary>
    public abstract class GestureContainer : SKCanvasView, IViewportable
    {
        #region Fields
        /// <summary>
        /// Cumulative pan offsets that were last applied. Each pan update moves the viewport only
        /// by the difference from these values.
        /// </summary>
        double lastTotalX, lastTotalY;
        /// <summary>
        /// Pinch and pan exclude each other: each Started status sets its own flag and clears the
        /// other. Running updates are ignored unless their own flag is set.
        /// </summary>
        private bool isPinching = true;
        private bool isPanning = true;
        /// <summary>
        /// The user-defined event being dragged. It is set on a left press over an event and
        /// cleared on enter, exit, release, wheel, pan completion or a non-left move.
        /// </summary>
        protected Drag LastDrag;
        #endregion

        /// <summary>
        /// Extents of the loaded traces, read from the shared TraceManager on every access rather
        /// than stored per view.
        /// </summary>
        public bool AllowTranslationTime { get; set; } = true;
        public abstract double TheTranslationTime { get; set; }
        public abstract double TheTranslationDb { get; set; }

        public bool AllowScaleTime { get; set; } = true;
        public bool AllowScaleDb { get; set; } = true;
        public bool AllowTranslationDb { get; set; }
        public abstract double TheScaleTime { get; set; }
        public abstract double TheScaleDb { get; set; }
        public abstract double PelsPerNs { get; set; }
        public abstract double PelsPerDb { get; set; }
        public double TheMinTime { get => TraceManager.Current.XMin; }
        public double TheMaxTime { get => TraceManager.Current.XMax; }
        public double TheMinDb { get => TraceManager.Current.YMin; }
        public double TheMaxDb { get => TraceManager.Current.YMax; }
        public Rectangle Rect { get; set; }
        /// <summary>
        /// Hit radius in pixels around a user-defined event. IsPointOnUserDefinedEvent converts it
        /// into time through PelsPerNs.
        /// </summary>
        private double EventSelectTolerance { get; } = 5;
        public GraphPage ZoomGraph { get; set; } // Graphpage for event zoom target, if any

        public double LastPressedX { get; set; }
        public double LastPressedY { get; set; }
        public SKMouseButton LastPressedMouseButton { get; set; }
        public double LastReleasedX { get; set; }
        public double LastReleasedY { get; set; }
        public SKMouseButton LastReleasedMouseButton { get; set; }

        /// <summary>
        /// For debug output.
        /// </summary>
        protected string TraceText { get; set; }

        /// <summary>
        /// Result of a hit test: the viewport used, the event found and the time and level under
        /// the point. The viewport is created once and reused when a drag is moved.
        /// </summary>
        protected class Drag
        {
            public TraceUtil.Viewport Viewport;
            public TraceEvent Event;
            public double Time;
            public double Db;
        }

        /// <summary>
        /// The abstract scale and translation setters run here, before the body of any derived
        /// constructor.
        /// </summary>
        protected GestureContainer() : base()
        {
            // Width and Height are read at construction, so Rect starts at whatever size the view
            // has then.
            Rect = new Rectangle(0, 0, Width, Height);
            TheScaleTime = 1;
            TheScaleDb = 1;
            TheTranslationTime = 0;
            TheTranslationDb = 0;

            EnableTouchEvents = true;

            // Single and double tap recognizers are both attached, so a double tap may also raise
            // the single-tap handler.
            TapGestureRecognizer tapRecognizerGraph = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapRecognizerGraph.Tapped += TapGesture_Tapped;
            GestureRecognizers.Add(tapRecognizerGraph);

            TapGestureRecognizer doubleTapRecognizerGraph = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            doubleTapRecognizerGraph.Tapped += TapGesture_DoubleTapped;
            GestureRecognizers.Add(doubleTapRecognizerGraph);

            PinchGestureRecognizer pinchGestureRecognizer = new PinchGestureRecognizer();
            pinchGestureRecognizer.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGestureRecognizer);

            PanGestureRecognizer panGestureRecognizer = new PanGestureRecognizer();
            panGestureRecognizer.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(panGestureRecognizer);
        }

        /// <summary>
        /// Centres ZoomGraph on the point of the last release. With nothing set in ZoomGraph, a tap
        /// does nothing.
        /// </summary>
        private void TapGesture_Tapped(object sender, EventArgs e)
        {
            if (ZoomGraph != null)
            {
                // The release point is mapped into ZoomGraph pixels by the canvas width ratio and
                // the scale ratio, negated, and offset by half the zoom width. Example: release X
                // 100, zoom canvas 400 and this canvas 800 (ratio 0.5), zoom scale 4 and this
                // scale 1 give -100·0.5·4 + 200 = 0.
                var newX = -LastReleasedX * (ZoomGraph.CanvasSize.Width / CanvasSize.Width) * (ZoomGraph.TheScaleTime / TheScaleTime) + ZoomGraph.CanvasSize.Width / 2f; // align to center
                var newY = -LastReleasedY * (ZoomGraph.CanvasSize.Height / CanvasSize.Height) * (ZoomGraph.TheScaleDb / TheScaleDb) + ZoomGraph.CanvasSize.Height / 2f; // align to center

                // do coordinates transformation
                TraceManager.Current.TranslateViewport(ZoomGraph, newX, newY);

                UpdateViews(null);
            }
        }

        /// <summary>
        /// Uses LastPressedX from the most recent OnTouch press as the tap position.
        /// </summary>
        private void TapGesture_DoubleTapped(object sender, EventArgs e)
        {
            // On UWP and macOS a double tap resets the time zoom and adds no event.
            if (Xamarin.Forms.Device.RuntimePlatform == "UWP" || Xamarin.Forms.Device.RuntimePlatform == "macOS")
            {
                ResetScale();
                return;
            }

            // With no traces loaded, a double tap does nothing. Otherwise the new event goes on
            // the selected trace, at the time and level found under the press X.
            if (TraceManager.Current.Traces.Count > 0)
            {
                TraceEvent newEvent = new TraceEvent();
                newEvent.Trace = TraceManager.Current.SelectedTrace;
                newEvent.EventType = (int)Common.Localizations.StringLists.EventType.EventTypeIndex.Undimensioned;
                newEvent.IsUserDefined = true;
                newEvent.IsVisible = true;

                // Get time for this event from this touch coordinates
                TraceUtil.Viewport viewport = new TraceUtil.Viewport(this, Rect, TraceManager.Units);
                // Only the X coordinate decides the time. The level comes from the trace at that
                // time, not from the tap's Y.
                viewport.GetYForXForTime(TraceManager.Current.SelectedTrace.Trace, LastPressedX, out _, out double time, out double mag);

                newEvent.TimeToEvent = time;
                newEvent.Db = mag;
                newEvent.Event = string.Empty;

                TraceManager.Current.AddEventToSelectedTrace(newEvent);
                UpdateViews(null);
            }
        }

        /// <summary>
        /// Finds a user defined event under the cursor for drag or right click operation.
        /// </summary>
        /// <returns> true if an existing event has been found</returns>
        private bool IsPointOnUserDefinedEvent(ref Drag drag, double x, double y)
        {
            // Creates the Drag and its viewport when the caller passes null, so callers can rely
            // on drag.Viewport afterwards even when nothing is hit.
            if (drag == null)
                drag = new Drag();

            if (drag.Viewport == null)
                drag.Viewport = new TraceUtil.Viewport(this, Rect, TraceManager.Units);

            var viewport = drag.Viewport;

            // Traces are searched in TraceManager order. On a miss, drag.Time and drag.Db keep the
            // values from the last trace searched.
            foreach (var trace in TraceManager.Current.Traces.Select((tr) => tr.Trace))
            {

                viewport.GetYForXForTime(trace, x, out _, out drag.Time, out drag.Db);

                // Takes the first user defined event within the tolerance at the time under the
                // cursor; the tolerance is in pixels, so dividing by the pixels per time unit turns
                // it into time at any zoom. An event only qualifies if its YPos is at or above
                // the point. A ref parameter cannot be read inside the lambda, so the time is copied.
                double time = drag.Time;
                foreach (var ev in trace.Events
                    .Where((ev) => ev.IsUserDefined && Math.Abs(ev.TimeToEvent - time) < (EventSelectTolerance / PelsPerNs) && ev.YPos <= y))
                {
                    drag.Event = ev;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves mouse and touch actions into hover cursors, event drags, right-click event
        /// creation and wheel zoom. It then appends action, device and contact details to TraceText
        /// and repaints.
        /// </summary>
        private Dictionary<long, SKPoint> dragDictionary = new Dictionary<long, SKPoint>();
        protected override void OnTouch(SKTouchEventArgs e)
        {
            TraceText = "Touched...";

            switch (e.ActionType)
            {
                case SKTouchAction.Cancelled:
                    TraceText += ", Cancelled";
                    break;
                case SKTouchAction.Entered:
                    TraceText += ", Entered";
                    LastDrag = null;
                    break;
                case SKTouchAction.Exited:
                    TraceText += ", Exited";
                    LastDrag = null;
                    break;
                case SKTouchAction.Moved:
                    TraceText += ", Moved";
                    // Any move without the left button ends a drag. A move can therefore only drag
                    // while the left button is held.
                    if (e.MouseButton != SKMouseButton.Left)
                        LastDrag = null;

                    {
                        // The hit test finds an event under the cursor; a drag takes the time and
                        // level under the cursor on the dragged event's own trace.
                        Drag drag = null;
                        // A fresh hit test on every move decides the cursor shape. It also
                        // provides a viewport for the drag step below.
                        var val = IsPointOnUserDefinedEvent(ref drag, e.Location.X, e.Location.Y);

                        // While a drag is active the cursor stays a hand even if the pointer has
                        // left the event's tolerance band.
                        if (LastDrag != null)
                        {
                            DependencyService.Get<IMouseCursor>()?.SetCursor(MouseCursorType.hand);

                            if (e.MouseButton == SKMouseButton.Left)
                            {
                                // Perform drag
                                if (LastDrag?.Event != null)
                                {
                                    // Time and level are read from the dragged event's own trace,
                                    // so the event stays on that trace even when the hit test
                                    // matched another one.
                                    drag.Viewport.GetYForXForTime(LastDrag.Event.Trace.Trace, e.Location.X, out _, out drag.Time, out drag.Db);
                                    LastDrag.Event.TimeToEvent = drag.Time;
                                    LastDrag.Event.Db = drag.Db;
                                    UpdateViews(new TraceChangedEventData { Operation = TraceChangedEventData.TraceOperation.Noop, Trace = LastDrag.Event.Trace });
                                }
                            }
                        }
                        else if (val)
                        {
                            DependencyService.Get<IMouseCursor>()?.SetCursor(MouseCursorType.hand);
                        }
                        else
                        {
                            DependencyService.Get<IMouseCursor>()?.SetCursor(MouseCursorType.arrow);
                        }
                    }

                    break;
                case SKTouchAction.Pressed:
                    // Pressed positions and button are stored for every press. The double-tap and
                    // pan handlers read them later.
                    LastPressedX = e.Location.X;
                    LastPressedY = e.Location.Y;
                    LastPressedMouseButton = e.MouseButton;

                    if (e.MouseButton == SKMouseButton.Left)
                    {
                        Drag drag = null;
                        // Only a left press can start a drag, and only when it lands on a
                        // user-defined event.
                        if (IsPointOnUserDefinedEvent(ref drag, e.Location.X, e.Location.Y))
                            LastDrag = drag;
                    }

                    TraceText += ", Pressed";
                    break;
                case SKTouchAction.Released:
                    LastReleasedX = e.Location.X;
                    LastReleasedY = e.Location.Y;
                    LastReleasedMouseButton = e.MouseButton;

                    // The dragged trace is captured before LastDrag is cleared, so the release can
                    // still refresh that trace.
                    var lastDraggedTrace = LastDrag?.Event?.Trace;

                    TraceText += ", Released";

                    LastDrag = null;

                    // right mouse button click to launch context menu
                    if (LastReleasedMouseButton == SKMouseButton.Right &&
                        TraceManager.Current.SelectedTrace != null)
                    {
                        // A right release with a trace selected adds a user-defined event at the
                        // release X. It is built the same way as on a double tap.
                        TraceEvent newEvent = new TraceEvent();
                        newEvent.Trace = TraceManager.Current.SelectedTrace;
                        newEvent.EventType = (int)Common.Localizations.StringLists.EventType.EventTypeIndex.Undimensioned;
                        newEvent.IsUserDefined = true;
                        newEvent.IsVisible = true;

                        // Get time for this event from this touch coordinates
                        TraceUtil.Viewport viewport = new TraceUtil.Viewport(this, Rect, TraceManager.Units);
                        viewport.GetYForXForTime(TraceManager.Current.SelectedTrace.Trace, LastReleasedX, out _, out double time, out double mag);

                        newEvent.TimeToEvent = time;
                        newEvent.Db = mag;
                        newEvent.Event = string.Empty;

                        TraceManager.Current.AddEventToSelectedTrace(newEvent);
                        UpdateViews(null);
                    }
                    else if(LastReleasedMouseButton == SKMouseButton.Left && lastDraggedTrace != null)
                    {
                        UpdateViews(new TraceChangedEventData { Operation = TraceChangedEventData.TraceOperation.Noop, Trace = lastDraggedTrace });
                    }
                    break;
                case SKTouchAction.WheelChanged:
                    // zoom in/out 
                    TraceText += ", WheelChanged";
                    LastDrag = null;
                    // By default the wheel zooms around the pointer position on this view.
                    float zoomXorigin = e.Location.X; // both GraphPage and ValLogPage
                    float zoomYorigin = e.Location.Y;
                    GestureContainer gestureContainer = this;
                    // Each wheel unit changes the scale by 1/1200. Example: a delta of 120 gives a
                    // factor of 1.1, and -120 gives 0.9.
                    float scale = 1.0f + (float)e.WheelDelta / 1200; 
                    var rect = Rect;
                    // With a ZoomGraph, that view is zoomed around its own canvas centre instead
                    // of the pointer.
                    if (ZoomGraph != null)
                    {
                        gestureContainer = ZoomGraph;
                        zoomXorigin = gestureContainer.CanvasSize.Width / 2; // ValLogPage only
                        zoomYorigin = gestureContainer.CanvasSize.Height / 2;
                        rect = gestureContainer.Rect;
                    }

                    // Zoom viewport by delta scale
                    TraceManager.Current.ScaleViewportByDeltaScale(gestureContainer, rect, scale, zoomXorigin, zoomYorigin);

                    TraceChangedEventData args = new TraceChangedEventData { Operation = TraceChangedEventData.TraceOperation.Noop };
                    UpdateViews(args);
                    break;
                default:
                    break;
            }

            // Device and contact details are appended only to the debug text.
            switch (e.DeviceType)
            {
                case SKTouchDeviceType.Mouse:
                    TraceText += ", Mouse";
                    break;
                case SKTouchDeviceType.Pen:
                    TraceText += ", Pen";
                    break;
                default:
                    TraceText += ", Touch";
                    break;
            }

            if (e.InContact)
            {
                TraceText += ", In Contact";
            }
            else
            {
                TraceText += ", Not In Contact";
            }

            e.Handled = false;
            InvalidateSurface();
        }

        /// <summary>
        /// Applies pinch zoom while the pinch owns the gesture, targeting ZoomGraph around its
        /// centre when one is set.
        /// </summary>
        public void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            TraceText = "Pinching...";
            switch (e.Status)
            {
                case GestureStatus.Started:
                    isPinching = true;
                    isPanning = false;
                    break;
                case GestureStatus.Running:
                    // A Running update passes only after a pinch Started has set isPinching and
                    // cleared isPanning. At construction both flags start true, so no update
                    // passes until then.
                    if (!isPinching || isPanning)
                        return;
                    // ScaleOrigin is a proportion of the view, so it is multiplied by the canvas
                    // size to get pixels. Example: 0.5 on an 800-pixel-wide canvas gives 400.
                    var ScaleXorigin = e.ScaleOrigin.X * CanvasSize.Width;
                    var ScaleYorigin = e.ScaleOrigin.Y * CanvasSize.Height;
                    GestureContainer gestureContainer = this;
                    // e.Scale is the change since the previous update, which is why it goes to
                    // ScaleViewportByDeltaScale.
                    var scale = e.Scale;
                    var rect = Rect;
                    if (ZoomGraph != null)
                    {
                        gestureContainer = ZoomGraph;
                        ScaleXorigin = gestureContainer.CanvasSize.Width / 2;
                        ScaleYorigin = gestureContainer.CanvasSize.Height / 2;
                        rect = gestureContainer.Rect;
                    }

                    // Zoom viewport by delta scale
                    TraceManager.Current.ScaleViewportByDeltaScale(gestureContainer, rect, scale, ScaleXorigin, ScaleYorigin);

                    UpdateViews(null);
                    break;
                case GestureStatus.Completed:
                    isPinching = false;
                    break;
            }

            InvalidateSurface();
        }

        /// <summary>
        /// Moves a dragged event on touch platforms, or pans the viewport when no drag is active.
        /// Pans are measured from lastTotalX/lastTotalY so each update applies only the new
        /// movement.
        /// </summary>
        public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            TraceText = "Panning...";
            switch (e.StatusType)
            {
                // Starting a pan takes the gesture from any pinch and restarts the running totals
                // at zero.
                case GestureStatus.Started:
                    isPanning = true;
                    isPinching = false;
                    lastTotalX = 0;
                    lastTotalY = 0;
                    break;
                case GestureStatus.Running:
                    if (isPinching || !isPanning)
                        return;

                    // Outside UWP and macOS, pan updates can drag events. On those two platforms
                    // dragging is handled by OnTouch instead.
                    if(Xamarin.Forms.Device.RuntimePlatform != "UWP" && Xamarin.Forms.Device.RuntimePlatform != "macOS")
                    {
                        // The current point is estimated as the press position plus 1.5 times the
                        // total pan offset.
                        double x = 1.5 * e.TotalX + LastPressedX;
                        double y = 1.5 * e.TotalY + LastPressedY;

                        Drag drag = null;
                        var val = IsPointOnUserDefinedEvent(ref drag, x, y);

                        // The dragged event moves only while the estimated point is still over a
                        // user-defined event.
                        if (LastDrag != null & val)
                        {
                            if (LastDrag?.Event != null)
                            {
                                drag.Viewport.GetYForXForTime(LastDrag.Event.Trace.Trace, x, out _, out drag.Time, out drag.Db);
                                LastDrag.Event.TimeToEvent = drag.Time;
                                LastDrag.Event.Db = drag.Db;
                                UpdateViews(new TraceChangedEventData { Operation = TraceChangedEventData.TraceOperation.Noop, Trace = LastDrag.Event.Trace });
                            }
                        }
                    }
                    

                    // The viewport pans only when no event is being dragged.
                    if (LastDrag == null)
                    {
                        // do x and y coordinates separately
                        double xMovement = e.TotalX - lastTotalX;
                        // The target defaults to this view and is replaced by InfoTrace when one
                        // exists and traces are loaded.
                        double yMovement = e.TotalY - lastTotalY;
                        IViewportable viewportable = this;

                        if (TraceManager.Current.InfoTrace != null && TraceManager.Current.Traces.Any())
                            viewportable = TraceManager.Current.InfoTrace;

                        // Converts pan distance from view units into canvas pixels. Example: Width
                        // 400 and CanvasSize.Width 800 turn a movement of 10 into 20.
                        double xChange = xMovement * CanvasSize.Width / Width;
                        double yChange = yMovement * CanvasSize.Height / Height;
                        if (ZoomGraph != null)
                        {
                            // top left corner of Zoom graph must show coords of middle of main graph
                            viewportable = ZoomGraph;

                            // For a ZoomGraph the movement is scaled by the size and zoom ratios
                            // and negated, so dragging the main graph moves the zoom view the
                            // opposite way.
                            xChange *= -(ZoomGraph.CanvasSize.Width / CanvasSize.Width) * (ZoomGraph.TheScaleTime / TheScaleTime);
                            yChange *= -(ZoomGraph.CanvasSize.Height / CanvasSize.Height) * (ZoomGraph.TheScaleDb / TheScaleDb);
                        }

                        // TranslateViewport may change xChange and yChange through ref, and the
                        // checks below read the adjusted values.
                        TraceManager.Current.TranslateViewport(viewportable, ref xChange, ref yChange);

                        // A total is recorded only when the applied change exceeds
                        // TranslateStepTolerance. Smaller movements keep building up against the
                        // old total until they are large enough to apply.
                        if (Math.Abs(xChange) > TraceManager.TranslateStepTolerance)
                            lastTotalX = e.TotalX;

                        if (Math.Abs(yChange) > TraceManager.TranslateStepTolerance)
                            lastTotalY = e.TotalY;

                        var args = new TraceChangedEventData { Operation = TraceChangedEventData.TraceOperation.Noop };
                        // When an InfoTrace exists, the update is reported as an adjustment of
                        // that trace.
                        if (TraceManager.Current.InfoTrace != null)
                        {
                            args.Operation = TraceChangedEventData.TraceOperation.Adjusted;
                            args.Trace = TraceManager.Current.InfoTrace;
                        }

                        UpdateViews(args);
                    }

                    break;
                // Ending a pan ends any drag as well.
                case GestureStatus.Completed:
                    isPanning = false;
                    LastDrag = null;
                    break;
            }

            InvalidateSurface();
        }

        /// <summary>
        /// Resets scale after pinching and double tapping on Windows
        /// </summary>
        public void ResetScale()
        {
            // Only the time axis is reset, on this view and on ZoomGraph. The level translation
            // and scale are left as they are.
            TheTranslationTime = 0;
            TheScaleTime = 1;
            if (ZoomGraph != null)
            {
                ZoomGraph.TheTranslationTime = 0;
                ZoomGraph.TheScaleTime = 1;
            }
            // Extents are recalculated with a null argument after the reset.
            TraceManager.Current.UpdateExtents(null);
        }
        /// <summary>
        /// Called after every viewport or event change. It receives null or data naming the
        /// operation and the affected trace, and derived views decide what to redraw.
        /// </summary>
        protected abstract void UpdateViews(TraceChangedEventData traceChangedData);
    }
}

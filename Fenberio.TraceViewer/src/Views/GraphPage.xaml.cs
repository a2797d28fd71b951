/*
 * Draws the traces held by TraceManager.Current with SkiaSharp, either on screen through
 * OnPaintSurface or scaled onto a caller's canvas through RenderPDF, and both paths go through
 * DrawTrace. Bindable properties arrive as strings or bools; their static change callbacks parse
 * them and store the results in private state such as poll periods, the antialias flag and the
 * translate/scale permissions. Pan and zoom values are not held here but forwarded to the
 * GraphPageViewModel in BindingContext, whose property changes trigger repaints. DrawTrace reuses
 * cached SKPaint objects between frames, and InDisplayHandler marks a draw in progress so the
 * display event does not invalidate during one. RenderPDF and GetRenderHeight depend on the size
 * recorded by an earlier on-screen paint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SkiaSharp;
using SkiaSharp.Views.Forms;

using Fenberio.TraceViewer.Utilities;
using Fenberio.TraceViewer.Models;
using Fenberio.TraceViewer.ViewModels;
using Fenberio.TraceViewer.DbModels;

namespace Fenberio.TraceViewer.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GraphPage : GestureContainer
    {
        /// <summary>
        /// Unassigned is the zero value, so it is both the bindable default and what the plain Mode
        /// property holds before any binding sets it.
        /// </summary>
        public enum TraceViewMode
        {
            Unassigned = 0,
            FullGraph = 1,
            DetailGraph = 2,
        }

        /// <summary>
        /// The change callback copies the new value into the plain Mode property; writing Mode
        /// directly does not update this bindable value, and a value that is not a TraceViewMode is
        /// ignored.
        /// </summary>
        public static readonly BindableProperty ModeProperty = BindableProperty.Create(
            propertyName: "Mode",
            returnType: typeof(TraceViewMode),
            declaringType: typeof(GraphPage),
            defaultValue: TraceViewMode.Unassigned,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnModePropertyChanged
         );

        public TraceViewMode Mode { get; set; }

        /// <summary>
        /// Overwritten from the snapped viewport on every DrawTrace call that gets past its early
        /// returns, and then copied to each trace.
        /// </summary>
        public override double PelsPerNs { get; set; }
        public override double PelsPerDb { get; set; }

        /// <summary>
        /// Background on screen when a ZoomGraph is attached; PDF output uses white instead.
        /// </summary>
        private SKColor _backColor = new SKColor(Colors.Background.R, Colors.Background.G, Colors.Background.B);

        /// <summary>
        /// The change callback parses the string as a number and stores 1000 divided by it as the
        /// display period in milliseconds, so "20" gives 50.
        /// </summary>
        public static readonly BindableProperty DisplayPollMSProperty = BindableProperty.Create(
            propertyName: "DisplayPollMS",
            returnType: typeof(string),
            declaringType: typeof(GraphPage),
            defaultValue: "",
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnDisplayPollMSPropertyChanged
         );

        public string DisplayPollMS { get; set; }

        /// <summary>
        /// Same conversion as the display rate: the parsed number becomes a read period of 1000
        /// divided by it.
        /// </summary>
        public static readonly BindableProperty ReadPollMSProperty = BindableProperty.Create(
            propertyName: "ReadPollMS",
            returnType: typeof(string),
            declaringType: typeof(GraphPage),
            defaultValue: "",
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnReadPollMSPropertyChanged
         );

        public string ReadPollMS { get; set; }

        /// <summary>
        /// This default lives only in the bindable property; the XResolution accessors below read
        /// and write XResolutionValue, which starts at 3.
        /// </summary>
        public static readonly BindableProperty XResolutionProperty = BindableProperty.Create(
            propertyName: "XResolution",
            returnType: typeof(string),
            declaringType: typeof(GraphPage),
            defaultValue: "10",
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnXResolutionPropertyChanged
         );

        /// <summary>
        /// Text view of XResolutionValue; text that does not parse as an int stores 0.
        /// </summary>
        public string XResolution
        {
            get
            {
                return (XResolutionValue).ToString();
            }
            set
            {
                int parsedValue = 0;
                int.TryParse(value, out parsedValue);
                XResolutionValue = parsedValue;
            }
        }

        /// <summary>
        /// Parsed with bool.TryParse by the callback, so any text it rejects turns antialiasing
        /// off.
        /// </summary>
        public static readonly BindableProperty AntialiasProperty = BindableProperty.Create(
            propertyName: "Antialias",
            returnType: typeof(string),
            declaringType: typeof(GraphPage),
            defaultValue: "true",
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnAntiAliasPropertyChanged
         );

        /// <summary>
        /// These four flags are copied by their callbacks onto the inherited AllowTranslation and
        /// AllowScale settings; any value that is not a bool is written as false.
        /// </summary>
        public static readonly BindableProperty AllowTranslationTimeProperty = BindableProperty.Create(
            propertyName: "AllowTranslationTime",
            returnType: typeof(bool),
            declaringType: typeof(GraphPage),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnAllowTranslationTimePropertyChanged
         );

        public static readonly BindableProperty AllowTranslationDbProperty = BindableProperty.Create(
            propertyName: "AllowTranslationDb",
            returnType: typeof(bool),
            declaringType: typeof(GraphPage),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnAllowTranslationDbPropertyChanged
         );

        public static readonly BindableProperty AllowScaleTimeProperty = BindableProperty.Create(
            propertyName: "AllowScaleTime",
            returnType: typeof(bool),
            declaringType: typeof(GraphPage),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnAllowScaleTimePropertyChanged
         );

        public static readonly BindableProperty AllowScaleDbProperty = BindableProperty.Create(
            propertyName: "AllowScaleDb",
            returnType: typeof(bool),
            declaringType: typeof(GraphPage),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnAllowScaleDbPropertyChanged
         );

        /// <summary>
        /// Gates the x-axis labels, title and gridlines block in DrawTrace.
        /// </summary>
        private bool DrawXAxisLabels { get; set; } = true;
        /// <summary>
        /// Paints are created lazily in DrawTrace; the size-dependent ones are set back to null
        /// there whenever the render size or font scale changes.
        /// </summary>
        private SKPaint DetailBackgroundPaint { get; set; }
        private SKPaint FullBackgroundPaint { get; set; }
        private SKPaint TracePaint { get; set; }
        private SKPaint MarkerPaint { get; set; }
        private SKPaint AxesPaint { get; set; }
        private SKPaint AxesFontPaint { get; set; }
        private SKPaint GridlinesPaint { get; set; }
        private SKPaint FramerateFontPaint { get; set; }
        private SKTypeface TraceFont { get; set; }
        private SKTypeface MarkerFont { get; set; }
        /// <summary>
        /// The -1 start values make the first DrawTrace call see a change and build fresh paints.
        /// </summary>
        private int LastScreenWidth { get; set; } = -1;
        private int LastScreenHeight { get; set; } = -1;
        private float LastFontScale { get; set; } = -1;
        /// <summary>
        /// Size of the most recent on-screen paint, which RenderPDF redraws at and GetRenderHeight
        /// scales from.
        /// </summary>
        private int LastPaintWidth { get; set; } = -1;
        private int LastPaintHeight { get; set; } = -1;
        /// <summary>
        /// Changed only through the XResolution setter, which SetXResolution and the bindable
        /// callback both feed.
        /// </summary>
        private int XResolutionValue { get; set; } = 3;
        /// <summary>
        /// Timestamps of the previous read and of the previous framerate-counted frame; the
        /// constructor sets them so the first interval is measured from page creation.
        /// </summary>
        private DateTime LastReadNow { get; set; }
        private DateTime LastDisplayNow { get; set; }
        /// <summary>
        /// Periods in milliseconds as computed by the read and display poll callbacks.
        /// </summary>
        private double TraceReadTimerMS { get; set; }
        private double TraceDisplayTimerMS { get; set; }
        /// <summary>
        /// True while OnPaintSurface or RenderPDF is inside DrawTrace; OnTraceDisplayEvent checks
        /// it before invalidating.
        /// </summary>
        private bool InDisplayHandler { get; set; } = false;
        /// <summary>
        /// Running sums and counts for the framerate averages; the strings stay null until the
        /// first average is formed and then hold two decimals.
        /// </summary>
        private double ReadFramerateTotal { get; set; } = 0;
        private int ReadFramerateCount { get; set; } = 0;
        private string ReadFramerate { get; set; } = null;
        private double DisplayFramerateTotal { get; set; } = 0;
        private int DisplayFramerateCount { get; set; } = 0;
        private string DisplayFramerate { get; set; } = null;
        /// <summary>
        /// Path read by OnTraceReadEvent; while it is null, reads do nothing.
        /// </summary>
        private string TraceFile { get; set; } = null;
        private bool AntiAlias { get; set; }
        private bool DrawYAxisLabels { get; set; } = false;
        private bool DrawFramerateStatistics { get; set; } = false;
        /// <summary>
        /// Alpha given to visible traces and events; hidden ones get HideColor, which is 0 unless
        /// assigned.
        /// </summary>
        private double VisibleColor { get; set; } = 255;
        private int HideColor { get; set; }
        private bool NeedsRedraw { get; set; } = false;
        /// <summary>
        /// Dash effect shared by the IsEOC and IsBOC event lines, created on first use and then
        /// kept.
        /// </summary>
        private SKPathEffect DashedPath { get; set; } = null;

        /// <summary>
        /// Null whenever BindingContext is not a GraphPageViewModel; the four overrides below then
        /// read 0 and drop writes.
        /// </summary>
        private GraphPageViewModel ViewModel => (BindingContext as GraphPageViewModel);

        public override double TheTranslationTime { get => (ViewModel?.TranslationTime ?? 0); set { if (ViewModel != null) ViewModel.TranslationTime = value; } }

        public override double TheTranslationDb { get => (ViewModel?.TranslationDb ?? 0); set { if (ViewModel != null) ViewModel.TranslationDb = value; } }

        public override double TheScaleTime { get => (ViewModel?.ScaleTime ?? 0); set { if (ViewModel != null) ViewModel.ScaleTime = value; } }

        public override double TheScaleDb { get => (ViewModel?.ScaleDb ?? 0); set { if (ViewModel != null) ViewModel.ScaleDb = value; } }

        /// <summary>
        /// Replaced when the view model raises SelectedTrace.
        /// </summary>
        private TdrTrace CurrentTrace { get; set; }

        static void OnModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(newValue is TraceViewMode))
                return;

            GraphPage self = bindable as GraphPage;
            TraceViewMode viewMode = (TraceViewMode)newValue;
            self.Mode = viewMode;
        }

        /// <summary>
        /// A string that fails to parse leaves pollRate at 0, and double division then gives
        /// positive infinity rather than throwing.
        /// </summary>
        static void OnReadPollMSPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GraphPage self = bindable as GraphPage;

            double pollRate = 0;
            double.TryParse((newValue as string), out pollRate);

            self.SetTraceReadTimer((1.0 / pollRate) * 1000);
        }

        static void OnDisplayPollMSPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GraphPage self = bindable as GraphPage;

            double pollRate = 0;
            double.TryParse((newValue as string), out pollRate);

            self.SetTraceDisplayTimer((1.0 / pollRate) * 1000);
        }

        /// <summary>
        /// Goes through SetXResolution and the XResolution setter, so the number is turned back
        /// into text and parsed again; unparsable input ends as 0.
        /// </summary>
        static void OnXResolutionPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GraphPage self = bindable as GraphPage;
            int parsedValue = 0;
            int.TryParse(newValue as string, out parsedValue);
            self.SetXResolution(parsedValue);
        }

        static void OnAntiAliasPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GraphPage self = bindable as GraphPage;
            bool parsedValue = false;
            bool.TryParse(newValue as string, out parsedValue);
            self.SetAntiAlias(parsedValue);
        }

        /// <summary>
        /// Each of the four Allow callbacks treats a non-bool value as false before assigning it.
        /// </summary>
        static void OnAllowTranslationTimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GraphPage self = bindable as GraphPage;
            bool parsedValue = false;
            if (newValue is bool) parsedValue = (bool)newValue;
            self.AllowTranslationTime = parsedValue;
        }

        static void OnAllowTranslationDbPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GraphPage self = bindable as GraphPage;
            bool parsedValue = false;
            if (newValue is bool) parsedValue = (bool)newValue;
            self.AllowTranslationDb = parsedValue;
        }

        static void OnAllowScaleTimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GraphPage self = bindable as GraphPage;
            bool parsedValue = false;
            if (newValue is bool) parsedValue = (bool)newValue;
            self.AllowScaleTime = parsedValue;
        }

        static void OnAllowScaleDbPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            GraphPage self = bindable as GraphPage;
            bool parsedValue = false;
            if (newValue is bool) parsedValue = (bool)newValue;
            self.AllowScaleDb = parsedValue;
        }

        public GraphPage()
        {
            // Set before any paint exists, so the first DrawTrace builds its paints with
            // antialiasing on.
            this.AntiAlias = true;
            this.LastDisplayNow = DateTime.Now;
            this.LastReadNow = DateTime.Now;

            InitializeComponent();

            // BindingContext is read right after InitializeComponent, so the handler is attached
            // only if a GraphPageViewModel is already the binding context at this point; a context
            // assigned later gets no subscription.
            GraphPageViewModel viewModel = BindingContext as GraphPageViewModel;
            if (viewModel != null)
            {
                viewModel.PropertyChanged += (sender, args) =>
                {
                    // Each of these three property names schedules a repaint; SelectedTrace also
                    // switches CurrentTrace first so that repaint sees the new selection.
                    if (args.PropertyName.Equals("Trace"))
                    {
                        InvalidateSurface();
                    }
                    else if (args.PropertyName.Equals("SelectedTrace"))
                    {
                        CurrentTrace = viewModel.SelectedTrace;
                        InvalidateSurface();
                    }
                    else if (args.PropertyName.Equals("NeedsRedraw"))
                    {
                        InvalidateSurface();
                    }
                };
            }
        }

        /// <summary>
        /// Requires a GraphPageViewModel as the binding context.
        /// </summary>
        protected override void UpdateViews(Events.TraceChangedEventData traceChangedData)
        {
            ViewModel.UpdateViews(traceChangedData);
        }

        public void Redraw()
        {
            this.InvalidateSurface();
        }

        public void SetTraceDisplayTimer(double pollInterval)
        {
            TraceDisplayTimerMS = pollInterval;
        }

        public void SetTraceReadTimer(double pollInterval)
        {
            TraceReadTimerMS = pollInterval;
        }

        /// <summary>
        /// Routed through the string property so the value is stored by the same parse as text
        /// input.
        /// </summary>
        public void SetXResolution(int xResolution)
        {
            XResolution = "" + xResolution;
        }

        public void SetAntiAlias(bool antiAlias)
        {
            AntiAlias = antiAlias;
        }

        /// <summary>
        /// Reads the whole file, then gives every trace in TraceManager its own int array decoded
        /// from the same bytes.
        /// </summary>
        private void OnTraceReadEvent()
        {
            if (TraceFile == null)
                return;

            byte[] bytes = null;

            // A failed read is logged with two entries carrying status 401 and leaves all trace
            // data and the read framerate unchanged.
            try
            {
                bytes = File.ReadAllBytes(TraceFile);
            }
            catch (Exception ex)
            {
                LogDataModel log = new LogDataModel
                {
                    LogTitle = "Read Trace Error",
                    LogDate = DateTime.Now,
                    Logs = new List<Logs>()
                    {
                        new Logs { Key = "Status:", Value = "Failed", StatusId = 401 },
                        new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 }
                    }
                };
                LogUtil.AddLog(log);
                return;
            }

            foreach (TdrTrace trace in TraceManager.Current.Traces)
            {
                // BlockCopy reinterprets the bytes in the machine's native byte order, and a
                // trailing partial int is dropped, so 10 bytes give 2 ints from the first 8. A new
                // array per trace keeps traces from sharing one buffer.
                int[] ary = new int[bytes.Length / sizeof(int)];
                Buffer.BlockCopy(bytes, 0, ary, 0, ary.Length * sizeof(int));
                trace.Trace.Data = ary;
            }

            // The instantaneous rate is 1000 divided by the milliseconds since the previous read,
            // and every two samples are averaged before the sums reset: gaps of 50 ms and 100 ms
            // give 20 and 10, shown as 15.00.
            DateTime newNow = DateTime.Now;
            double duration = (newNow - LastReadNow).TotalMilliseconds;
            LastReadNow = newNow;
            double frameRate = (1000.0 / duration);
            ReadFramerateTotal += frameRate;
            ReadFramerateCount++;
            if (ReadFramerateCount > 1)
            {
                double avgFramerate = ReadFramerateTotal / ReadFramerateCount;
                ReadFramerate = $"{avgFramerate:F2}";
                ReadFramerateTotal = 0;
                ReadFramerateCount = 0;
            }
        }

        /// <summary>
        /// Does nothing while DrawTrace is running for the screen or for a PDF.
        /// </summary>
        private void OnTraceDisplayEvent()
        {
            if (InDisplayHandler == true)
                return;

            InvalidateSurface();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            // When the info trace's time translation lies outside the TraceManager limits, the
            // whole paint is skipped and nothing is drawn this frame.
            if (TraceManager.Current.InfoTrace != null)
            {
                if (TraceManager.Current.InfoTrace.TheTranslationTime > TraceManager.MaxTimeAdjust||
                    TraceManager.Current.InfoTrace.TheTranslationTime < TraceManager.MinTimeAdjust)
                {
                    return;
                }
            }

            InDisplayHandler = true;

            var surface = e.Surface;
            int width = e.Info.Width;
            int height = e.Info.Height;
            // Recorded for RenderPDF and GetRenderHeight, which replay this size.
            LastPaintWidth = width;
            LastPaintHeight = height;

            // Screen drawing uses font scale 1 and the screen colours.
            DrawTrace(surface.Canvas, width, height, 1, false);

            InDisplayHandler = false;
        }

        /// <summary>
        /// Predicts the height RenderPDF occupies for a target width: outside UWP the vertical
        /// factor is a fixed 0.9 and width is ignored, while on UWP the last paint is scaled
        /// uniformly. With a last paint of 800 by 600 and width 400 this gives 300 on UWP and 540
        /// elsewhere. An earlier on-screen paint must have recorded the size.
        /// </summary>
        public int GetRenderHeight(int width)
        {
            float scaleX;

            if (Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.UWP)
            {
                scaleX = 0.9f;
            }
            else
            {
                scaleX = (float)width / (float)LastPaintWidth;
            }

            return (int)(LastPaintHeight * scaleX);
        }

        /// <summary>
        /// Draws the last screen-sized layout onto the caller's canvas at the offset, scaled so its
        /// width matches the given width. Save and Restore keep the translate, scale and clip from
        /// reaching the caller's later drawing.
        /// </summary>
        public void RenderPDF(SKCanvas canvas, int width, int xOffset, int yOffset)
        {
            InDisplayHandler = true;

            canvas.Save();
            canvas.Translate(xOffset, yOffset);

            float scaleX = (float)width / (float)LastPaintWidth;
            if (Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.UWP)
            {
                canvas.Scale(scaleX, 0.9f);
                // The clip rectangle is given in unscaled coordinates and is transformed by the
                // scale just set, so it covers exactly the scaled graph.
                canvas.ClipRect(new SKRect(0, 0, LastPaintWidth, LastPaintHeight), SKClipOperation.Intersect, false);
            }
            else
            {
                canvas.Scale(scaleX);
                canvas.ClipRect(new SKRect(0, 0, LastPaintWidth, LastPaintHeight), SKClipOperation.Intersect, false);
            }

            // Font scale 3 differs from the screen's 1, so this call rebuilds the cached paints,
            // and the next screen paint rebuilds them again.
            DrawTrace(canvas, LastPaintWidth, LastPaintHeight, 3, true);

            canvas.Restore();

            InDisplayHandler = false;
        }

        /// <summary>
        /// Draws in order the background, a shaded band for the ZoomGraph range, gridlines and axis
        /// labels, one polyline per trace, event lines with markers and rotated labels, interval
        /// arrows between consecutive type-1 events, and the optional framerate text.
        /// </summary>
        private void DrawTrace(SKCanvas canvas, int width, int height, float fontScale, bool forPDF)
        {
            string fontName = "DroidSansMono.ttf";

            // The cached paints are rebuilt only when the size or font scale differs from the
            // previous call, because their TextSize and antialias flag are fixed when they are
            // created. The fonts and the background paints are kept across changes.
            if ((width != LastScreenWidth) || (height != LastScreenHeight) || (fontScale != LastFontScale))
            {
                LastScreenWidth = width;
                LastScreenHeight = height;
                LastFontScale = fontScale;
                TracePaint = null;
                MarkerPaint = null;
                AxesPaint = null;
                AxesFontPaint = null;
                GridlinesPaint = null;
                FramerateFontPaint = null;
            }

            if (DetailBackgroundPaint == null)
            {
                DetailBackgroundPaint = new SKPaint();
            }
            // Detail background and gridline colours are the same for screen and PDF; only the
            // full background changes with the target.
            DetailBackgroundPaint.Color = forPDF ? SKColors.White : SKColors.White;

            if (FullBackgroundPaint == null)
            {
                FullBackgroundPaint = new SKPaint();
            }
            FullBackgroundPaint.Color = forPDF ? SKColors.White : _backColor;

            if (GridlinesPaint == null)
            {
                GridlinesPaint = new SKPaint
                {
                    IsAntialias = AntiAlias,
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 1
                };
            }
            GridlinesPaint.Color = forPDF ? SKColors.LightGray : SKColors.LightGray;

            var skRect = new SKRect(0, 0, width, height);
            // The detail paint is used when no ZoomGraph is attached, the full paint otherwise.
            canvas.DrawRect(skRect, (ZoomGraph == null) ? DetailBackgroundPaint : FullBackgroundPaint);

            // These returns leave only the background painted and also skip the Flush at the end.
            if (TraceManager.Current.Traces.Count == 0)
            {
                return;
            }

            if (!TraceManager.Current.ExtentsUpdated)
            {
                return;
            }

            // Typefaces are loaded once and survive size changes, unlike the paints that use them.
            if (TraceFont == null)
            {
                TraceFont = FontUtil.GetTypeface(fontName);
            }

            if (MarkerFont == null)
            {
                MarkerFont = FontUtil.GetTypeface(fontName);
            }

            // The viewports built below take their pixel extent from Rect.
            Rect = new Rectangle(0, 0, width, height);

            // Text sizes convert a base size in view units to canvas pixels and multiply by
            // fontScale: with CanvasSize.Width 1600, Width 800 and fontScale 1, the base of 16
            // becomes 32 pixels.
            if (TracePaint == null)
            {
                TracePaint = new SKPaint
                {
                    IsAntialias = AntiAlias,
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 2,
                    Color = SKColors.White,
                    TextSize = (float)(16 * CanvasSize.Width / Width * fontScale),
                    Typeface = TraceFont,
                };
            }

            if (MarkerPaint == null)
            {
                MarkerPaint = new SKPaint
                {
                    IsAntialias = AntiAlias,
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 2,
                    Color = SKColors.White,
                    TextSize = (float)(14 * CanvasSize.Width / Width * fontScale),
                    Typeface = TraceFont,
                };
            }

            if (AxesFontPaint == null)
            {
                AxesFontPaint = new SKPaint
                {
                    IsAntialias = AntiAlias,
                    Style = SKPaintStyle.Fill,
                    Color = SKColors.LightGray,
                    StrokeWidth = 1,
                    TextSize = (float)(16 * CanvasSize.Width / Width * fontScale),
                    Typeface = TraceFont,
                };
            }

            // The pixel scales below are read only after SnapZoomAndOverview has run on this
            // viewport.
            TraceUtil.Viewport viewport = new TraceUtil.Viewport(this, Rect, TraceManager.Units);
            TraceUtil.SnapZoomAndOverview(viewport);

            if (DashedPath == null)
            {
                // The intervals alternate on and off lengths: a 15 dash and two dots of 2, each
                // followed by a gap of 5.
                DashedPath = SKPathEffect.CreateDash(new float[] { 15, 5, 2, 5, 2, 5 }, 0.0f);
            }

            PelsPerNs = viewport.TheViewport.PelsPerNs;
            PelsPerDb = viewport.TheViewport.PelsPerDb;
            // Every trace receives the same pixel scales, so per-trace coordinate helpers agree
            // with this page.
            foreach (TdrTrace trace in TraceManager.Current.Traces)
            {
                trace.PelsPerNs = PelsPerNs;
                trace.PelsPerDb = PelsPerDb;
            }

            // Bottom edge of the plot area, leaving six x-heights at the bottom for the axis
            // labels and title.
            float yAxisMargin = height - AxesFontPaint.FontMetrics.XHeight * 6;

            // When a ZoomGraph exists, the time span its viewport shows is mapped into this
            // graph's pixels and shaded from the top down to the axis margin.
            if (ZoomGraph != null)
            {
                TraceUtil.Viewport overviewViewport = new TraceUtil.Viewport(
                    ZoomGraph,
                    ZoomGraph.Rect,
                    TraceManager.Units);

                viewport.GetPointXYForTime(
                    overviewViewport.MinTime,
                    overviewViewport.MinDb,
                    out double ovX1,
                    out double ovY1);
                viewport.GetPointXYForTime(
                    overviewViewport.MaxTime,
                    overviewViewport.MaxDb,
                    out double ovX2,
                    out double ovY2);

                // TracePaint is reused for the traces and events later, so its style goes to Fill
                // only for the band and back to Stroke afterwards.
                TracePaint.Style = SKPaintStyle.Fill;

                using (SKPath path = new SKPath())
                {
                    TracePaint.Color = SKColor.Parse("#E5E5E5");
                    path.MoveTo((float)ovX2, 0);
                    path.LineTo((float)ovX2, yAxisMargin);
                    path.LineTo((float)ovX1, yAxisMargin);
                    path.LineTo((float)ovX1, 0);

                    canvas.DrawPath(path, TracePaint);
                }

                TracePaint.Style = SKPaintStyle.Stroke;
            }

            // A second viewport built from the same inputs after snapping; it supplies the axes
            // and the visible time range used for the data and the cursor clamp.
            TraceUtil.Viewport axesViewport = new TraceUtil.Viewport(this, Rect, TraceManager.Units);

            // Later code reads labels 0 and 1, so at least two x-axis labels are needed.
            var axes = TraceUtil.GetAxes(axesViewport, TraceManager.XLabelCount + 1);

            AxesFontPaint.Color = (ZoomGraph != null ? SKColors.DarkGray : SKColors.DarkGray);

            if (DrawXAxisLabels)
            {
                float xHeight = AxesFontPaint.FontMetrics.XHeight;
                double xAxisMargin = xHeight * 10;

                // Horizontal gridlines are spaced by the pixel gap between the first two x labels,
                // rescaled by render size over canvas size in each direction. With labels at 100
                // and 200 and a render size equal to CanvasSize, lines go at yAxisMargin,
                // yAxisMargin minus 100 and so on upward.
                if (TraceManager.ShowGridlines)
                {
                    TraceUtil.AxisText text1 = axes.XAxis.Labels[1];
                    double xAxisLeft = text1.X;
                    TraceUtil.AxisText text2 = axes.XAxis.Labels[0];
                    double xAxisRight = text2.X;
                    double axisPelsPerX = (xAxisLeft - xAxisRight) * ((double)width / CanvasSize.Width);
                    double axisMultiplier = (double)height / CanvasSize.Height;
                    double xInterval = (axisPelsPerX / axisMultiplier);

                    // Stops once a line would lie above the top; the cap of 100 also ends the loop
                    // when the interval is zero or negative.
                    for(int i=0; i<100; ++i)
                    {
                        double newPos = yAxisMargin - (xInterval * i);
                        if(newPos < 0)
                        {
                            break;
                        }
                        canvas.DrawLine(
                            0,
                            (float)newPos,
                            width,
                            (float)newPos,
                            GridlinesPaint);
                    }
                }

                // Every label gets a vertical gridline, but the first label's text is not drawn.
                bool skipFirst = false;
                foreach (TraceUtil.AxisText label in axes.XAxis.Labels)
                {
                    if (TraceManager.ShowGridlines)
                    {
                        canvas.DrawLine(
                            (float)label.X,
                            yAxisMargin,
                            (float)label.X,
                            0,
                            GridlinesPaint);
                    }

                    if (!skipFirst)
                    {
                        skipFirst = true;
                    }
                    else
                    {
                        string name = label.Text;
                        // Each label is centred on its x and sits three x-heights above the
                        // bottom; the title below is centred on the whole width, one x-height up.
                        canvas.DrawText(
                            label.Text,
                            (float)(label.X - AxesFontPaint.MeasureText(name) / 2),
                            (height - AxesFontPaint.FontMetrics.XHeight * 3),
                            AxesFontPaint);
                    }
                }

                canvas.DrawText(
                    axes.XAxis.Title,
                    ((width / 2f) - AxesFontPaint.MeasureText(axes.XAxis.Title) / 2),
                    (height - AxesFontPaint.FontMetrics.XHeight * 1),
                    AxesFontPaint);
            }

            if (DrawYAxisLabels)
            {
                // Each y label is followed by the axis title and lifted one x-height above its
                // position.
                foreach (TraceUtil.AxisText label in axes.YAxis.Labels)
                {
                    string name = label.Text;
                    canvas.DrawText(
                        label.Text + " " + axes.YAxis.Title,
                        (float)label.X,
                        (float)(label.Y - AxesFontPaint.FontMetrics.XHeight),
                        AxesFontPaint);
                }
            }

            // Each trace becomes one polyline sampled at every pixel column, coloured from the
            // trace with its alpha replaced by VisibleColor or HideColor.
            foreach(TdrTrace trace in TraceManager.Current.Traces)
            {
                TracePaint.Color = new SKColor(trace.Trace.TraceColor.R, trace.Trace.TraceColor.G, trace.Trace.TraceColor.B, trace.Trace.TraceColor.A);
                TracePaint.Color = TracePaint.Color.WithAlpha((byte)(trace.Trace.IsVisible ? VisibleColor : HideColor));

                using (SKPath path = new SKPath())
                {
                    bool first = true;
                    for (int xx = 0; xx < width; ++xx)
                    {
                        // A column is used only when ScopedData yields data and the viewport finds
                        // a y for it; skipped columns are bridged, because the next accepted point
                        // is joined with LineTo.
                        if ((TraceUtil.ScopedData(ZoomGraph, trace.IsMultiAcquisition, axesViewport.MinTime, axesViewport.MaxTime, trace.Trace, trace.Traces, trace.Overview) != null) &&
                            viewport.GetYForXForTime(trace, (double)xx, out double yy, out double val, out double db))
                        {
                            if (first == true)
                            {
                                first = false;
                                path.MoveTo((float)xx, (float)yy);
                            }
                            else
                            {
                                path.LineTo((float)xx, (float)yy);
                            }
                        }
                    }
                    canvas.DrawPath(path, TracePaint);
                }
            }

            // Filled while drawing event lines and reused afterwards for the interval arrows.
            List<Tuple<TdrTrace, TraceEvent>> events = new List<Tuple<TdrTrace, TraceEvent>>();

            // lastIndex is shared by all traces, so label rows continue from one trace's events
            // into the next.
            int lastIndex = 0;

            float yOrigin = AxesFontPaint.FontMetrics.XHeight;

            {
                bool cursorPassesText = false;
               float textBoundary = AxesFontPaint.FontMetrics.XHeight * 6;
                TraceUtil.AxisText text1 = axes.XAxis.Labels[1];
                float xAxisLeft = (float)text1.X;
                TraceUtil.AxisText text2 = axes.XAxis.Labels[0];
                float xAxisRight = (float)text2.X;

                // Label rows step 3.2 x-heights without a ZoomGraph and 1 x-height with one; the
                // two boundaries decide when the stepping turns around.
                float boundaryHigh = (ZoomGraph != null ? textBoundary * 1.8f : textBoundary * 5);
                float boundaryLow = (ZoomGraph != null ? AxesFontPaint.FontMetrics.XHeight * 3 : AxesFontPaint.FontMetrics.XHeight * 5);

                float textOriginY = yOrigin;
                foreach (TdrTrace trace in TraceManager.Current.Traces)
                {
                    int iEvent = 0;
                    foreach (TraceEvent traceEvent in trace.Trace.Events)
                    {
                        ++iEvent;

                        // The direction is chosen from the previous label's y. With x-height 10
                        // and no ZoomGraph the step is 32, boundaryHigh 300 and boundaryLow 50:
                        // labels fall at 10, 42, up to 330; since 330 exceeds 300 the direction
                        // flips, but the post-decrement still yields 362 before the climb 330, 298
                        // and on to 42, and 42 being under 50 starts the fall again from 10.
                        if (textOriginY < boundaryLow)
                        {
                            cursorPassesText = false;
                        }
                        else if (textOriginY > boundaryHigh)
                        {
                            cursorPassesText = true;
                        }

                        if (cursorPassesText)
                        {
                            textOriginY = (AxesFontPaint.FontMetrics.XHeight + ((ZoomGraph == null) ? (AxesFontPaint.FontMetrics.XHeight * 3.2f) : (AxesFontPaint.FontMetrics.XHeight * 1f)) * (lastIndex--));
                        }
                        else
                        {
                            textOriginY = (AxesFontPaint.FontMetrics.XHeight + ((ZoomGraph == null) ? (AxesFontPaint.FontMetrics.XHeight * 3.2f) : (AxesFontPaint.FontMetrics.XHeight * 1f)) * (lastIndex++));
                        }
                        // The chosen row is stored on the event itself.
                        traceEvent.YPos = textOriginY;

                        events.Add(new Tuple<TdrTrace, TraceEvent>(trace, traceEvent));

                        // Reset for each event because the previous one may have left a dash
                        // effect, a width of 1 or the fill style.
                        TracePaint.PathEffect = null;
                        TracePaint.StrokeWidth = 2;
                        // Cursors use a fixed dark colour, IsEOC and IsBOC events a black dashed
                        // line that is 1 wide for IsBOC, and other events their own colour.
                        if (traceEvent.IsCursor)
                        {
                            TracePaint.Color = new SKColor(10, 13, 33);
                        }
                        else if (traceEvent.IsEOC || traceEvent.IsBOC)
                        {
                            TracePaint.PathEffect = DashedPath;
                            TracePaint.Color = new SKColor(0, 0, 0);
                            if (traceEvent.IsBOC)
                            {
                                TracePaint.StrokeWidth = 1;
                            }
                        }
                        else
                        {
                            TracePaint.Color = new SKColor(traceEvent.EventColor.R, traceEvent.EventColor.G, traceEvent.EventColor.B, traceEvent.EventColor.A);
                        }

                        TracePaint.Color = TracePaint.Color.WithAlpha((byte)(traceEvent.IsVisible ? VisibleColor : HideColor));

                        // The label text is built before the cursor clamp below, so a clamped
                        // cursor's label still shows its earlier time in this frame.
                        string name = (traceEvent.ShowDetails ? traceEvent.Name + ": " : string.Empty) +
                            TraceUtil.GetEventUnitString(trace, traceEvent.TimeToEventAdjusted);

                        float labelWidth = TracePaint.MeasureText(name);

                        if (traceEvent.IsCursor)
                        {
                            // A cursor outside the visible range is pinned to its nearer edge, and
                            // the pinned time is written back to the event so it stays there.
                            if (axesViewport.MinTime >= traceEvent.TimeToEventAdjusted)
                            {
                                traceEvent.TimeToEventAdjusted = axesViewport.MinTime;
                            }
                            if (axesViewport.MaxTime <= traceEvent.TimeToEventAdjusted)
                            {
                                traceEvent.TimeToEventAdjusted = axesViewport.MaxTime;
                            }
                        }
                        // Only x is used here; the line's vertical extent comes from the label row
                        // and the baseline.
                        viewport.GetPointXYForTime(trace, traceEvent.TimeToEventAdjusted, 0, out double xx, out double yy);

                        float textOffsetX = labelWidth + 20;
                        // On the right half of the graph the line moves left by the current stroke
                        // width.
                        if (xx > width / 2)
                        {
                            textOffsetX *= -1;
                            xx -= TracePaint.StrokeWidth;
                        }

                        // The line runs from the label row down to the baseline six x-heights
                        // above the bottom.
                        canvas.DrawLine(
                            (float)xx,
                            textOriginY,
                            (float)xx,
                            height - textBoundary,
                            TracePaint);

                        // Markers are a filled circle of radius 8 at the label row for cursors, a
                        // 16 by 16 square resting on the baseline for IsEOC and IsBOC events, and
                        // otherwise a triangle 20 wide and 20 high pointing up from the baseline.
                        if (traceEvent.IsCursor)
                        {
                            TracePaint.Style = SKPaintStyle.Fill;
                            canvas.DrawCircle((float)xx, textOriginY, 8, TracePaint);
                        }
                        else if (traceEvent.IsEOC || traceEvent.IsBOC)
                        {
                            TracePaint.Style = SKPaintStyle.Fill;
                            SKRect l = new SKRect();
                            l.Size = new SKSize(16, 16);
                            l.Location = new SKPoint((float)(xx - (l.Size.Width / 2)), height - textBoundary - l.Size.Height);
                            canvas.DrawRect(l, TracePaint);
                        }
                        else
                        {
                            using (SKPath path = new SKPath())
                            {
                                path.MoveTo((float)xx, height - textBoundary - 20);
                                path.LineTo((float)(xx - 10), height - textBoundary);
                                path.LineTo((float)(xx + 10), height - textBoundary);
                                path.Close();

                                TracePaint.Style = SKPaintStyle.Fill;

                                canvas.DrawPath(path, TracePaint);
                            }
                        }

                        // Rotated labels are drawn only when no ZoomGraph is attached.
                        if (ZoomGraph == null)
                        {
                            TracePaint.Style = SKPaintStyle.Fill;

                            canvas.Save();

                            // Rotating 270 degrees about a point 10 left of the triangle tip turns
                            // the text to read upward; drawing it 40 units right of the pivot puts
                            // its start 40 pixels above the pivot.
                            canvas.RotateDegrees(270, (float)(xx - 10), height - textBoundary - 20);

                            canvas.DrawText(
                                name,
                                (float)(xx + 30),
                                height - textBoundary - 20,
                                TracePaint);

                            TracePaint.Style = SKPaintStyle.Stroke;

                            // Restore undoes the rotation so the next event draws unrotated.
                            canvas.Restore();
                        }
                    }
                }

                // Leaves TracePaint solid and 2 wide for the next frame.
                TracePaint.StrokeWidth = 2;
                TracePaint.PathEffect = null;

                double lastX1 = 0;

                {
                    Tuple<TdrTrace, TraceEvent> last = null;

                    // OrderBy is stable, so events with equal adjusted times keep their collection
                    // order.
                    events = events.OrderBy(o => (o.Item2.TimeToEventAdjusted)).ToList();

                    foreach (Tuple<TdrTrace, TraceEvent> eventPair in events)
                    {
                        // Only visible events with EventType 1 take part, and each one's arrow
                        // spans back to the previous such event, even when that event belongs to
                        // another trace.
                        if ((!eventPair.Item2.IsVisible) ||
                            (eventPair.Item2.EventType != 1))
                            continue;

                        viewport.GetPointXYForTime(eventPair.Item1, eventPair.Item2.TimeToEventAdjusted, 0, out double x1, out double y1);

                        if (last != null)
                        {
                            float xHeight = AxesFontPaint.FontMetrics.XHeight;
                            // Arrows sit on a fixed row ten x-heights up from the bottom plus 20
                            // pixels, whatever y the viewport returned.
                            double markerHeight = xHeight * 10;

                            // The label is the absolute time difference formatted with the later
                            // event's trace, and the arrow colour also comes from the later event.
                            string eventName = TraceUtil.GetEventUnitString(
                                eventPair.Item1,
                                Math.Abs(eventPair.Item2.TimeToEventAdjusted - last.Item2.TimeToEventAdjusted));

                            MarkerPaint.Color = new SKColor(eventPair.Item2.EventColor.R, eventPair.Item2.EventColor.G, eventPair.Item2.EventColor.B, eventPair.Item2.EventColor.A);

                            y1 = (height - markerHeight + 20);

                            // Shaft and arrowheads are inset 10 pixels from each event's x, with
                            // heads 10 long: events at 100 and 300 give a shaft from 110 to 290
                            // and text centred on 200.
                            canvas.DrawLine((float)(lastX1 + 10), (float)y1, (float)(lastX1 + 20), (float)(y1 - 10), MarkerPaint);
                            canvas.DrawLine((float)(lastX1 + 10), (float)y1, (float)(lastX1 + 20), (float)(y1 + 10), MarkerPaint);
                            canvas.DrawLine((float)(lastX1 + 10), (float)y1, (float)(x1 - 10), (float)y1, MarkerPaint);
                            canvas.DrawLine((float)(x1 - 10), (float)y1, (float)(x1 - 20), (float)(y1 - 10), MarkerPaint);
                            canvas.DrawLine((float)(x1 - 10), (float)y1, (float)(x1 - 20), (float)(y1 + 10), MarkerPaint);

                            // Fill is used only for the text and switched back to Stroke for the
                            // next arrow.
                            MarkerPaint.Style = SKPaintStyle.Fill;
                            canvas.DrawText(
                                eventName,
                                (float)(((x1 + lastX1) - MarkerPaint.MeasureText(eventName)) /  2),
                                (float)(y1 - 10),
                                MarkerPaint);
                            MarkerPaint.Style = SKPaintStyle.Stroke;
                        }

                        lastX1 = x1;
                        last = eventPair;
                    }
                }

                // The framerate overlay is off by default.
                if (DrawFramerateStatistics == true)
                {

                    // Created without a typeface, so SkiaSharp uses its default one.
                    if (FramerateFontPaint == null)
                    {
                        FramerateFontPaint = new SKPaint
                        {
                            IsAntialias = AntiAlias,
                            Style = SKPaintStyle.Fill,
                            Color = SKColors.White,
                            StrokeWidth = 1,
                            TextSize = (float)(20 * CanvasSize.Width / Width * fontScale),
                        };
                    }

                    // The display rate is averaged over 11 frames, because the pre-increment
                    // passes 10 on the eleventh sample; frames 20 ms apart give 50 per sample and
                    // show 50.00.
                    DateTime newNow = DateTime.Now;
                    double duration = (newNow - LastDisplayNow).TotalMilliseconds;
                    LastDisplayNow = newNow;
                    double frameRate = (1000.0 / duration);
                    DisplayFramerateTotal += frameRate;
                    if (++DisplayFramerateCount > 10)
                    {
                        double avgFramerate = DisplayFramerateTotal / DisplayFramerateCount;
                        DisplayFramerate = $"{avgFramerate:F2}";
                        DisplayFramerateTotal = 0;
                        DisplayFramerateCount = 0;
                    }

                    // Until the first averages exist, the null strings concatenate as empty text,
                    // so only the captions show.
                    canvas.DrawText(
                        "Display Frames/sec: " + DisplayFramerate,
                        20,
                        20,
                        FramerateFontPaint);
                    canvas.DrawText(
                        "Read Frames/sec: " + ReadFramerate,
                        20,
                        40,
                        FramerateFontPaint);
                    // Drawn at mid-height only when TraceText has content.
                    if (!string.IsNullOrEmpty(TraceText))
                    {
                        canvas.DrawText(
                            TraceText,
                            20,
                            height / 2f,
                            FramerateFontPaint);
                    }
                }

                // Reached only when drawing got past the early returns above.
                canvas.Flush();
            }
        }
    }
}

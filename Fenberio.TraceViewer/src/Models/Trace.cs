/*
 * Holds one trace for plotting: raw integer samples, axis limits, events, acquisition settings and
 * display flags mapped to JSON keys, plus pan and zoom state for each axis. The Min and Max Time
 * and Db getters only mirror XMin, XMax, YMin and YMax, so time runs along x and dB along y. Each
 * Allow flag pairs with a translation or scale value, but the flags never gate those setters here.
 */
using Newtonsoft.Json;
using SkiaSharp;

namespace Fenberio.TraceViewer.Models
{
    public class Trace
    {
        private double theTranslationTime;
        /// <summary>
        /// Plain pass-through: setting it raises no notification and is not clamped to any range.
        /// </summary>
        public double TheTranslationTime
        {
            get
            {
                return theTranslationTime;
            }
            set
            {
                theTranslationTime = value;
            }

        }

        /// <summary>
        /// Same pass-through pattern as TheTranslationTime, for the dB axis.
        /// </summary>
        double theTranslationDb;
        public double TheTranslationDb
        {
            get
            {
                return theTranslationDb;
            }
            set
            {
                theTranslationDb = value;
            }
        }
        /// <summary>
        /// Time panning, time zoom and dB zoom start allowed, while dB panning starts false as the
        /// bool default.
        /// </summary>
        private bool allowTranslationTime = true;

        public bool AllowTranslationTime
        {
            get { return allowTranslationTime; }
            set { allowTranslationTime = value; }
        }
        private bool allowTranslationDb;

        public bool AllowTranslationDb
        {
            get { return allowTranslationDb; }
            set { allowTranslationDb = value; }
        }
        private bool allowScaleTime = true;

        public bool AllowScaleTime
        {
            get { return allowScaleTime; }
            set { allowScaleTime = value; }
        }
        /// <summary>
        /// TheScaleTime and TheScaleDb start at 0; no default zoom factor is set here.
        /// </summary>
        private double theScaleTime;

        public double TheScaleTime
        {
            get
            {
                return theScaleTime;
            }
            set
            {
                theScaleTime = value;
            }


        }
        private bool allowScaleDb = true;

        public bool AllowScaleDb
        {
            get { return allowScaleDb; }
            set { allowScaleDb = value; }
        }
        private double theScaleDb;

        public double TheScaleDb
        {
            get
            {
                return theScaleDb;
            }
            set
            {
                theScaleDb = value;
            }
        }

        /// <summary>
        /// Read-only alias of XMin, so changing XMin changes this value.
        /// </summary>
        public double TheMinTime
        {
            get
            {
                return XMin;
            }
        }

        public double TheMaxTime
        {
            get
            {
                return XMax;
            }
        }

        public double TheMinDb
        {
            get
            {
                return YMin;
            }
        }

        public double TheMaxDb
        {
            get
            {
                return YMax;
            }
        }

        /// <summary>
        /// Pixel-per-unit factors set from outside; no member here computes them from Width, Height
        /// or the limits.
        /// </summary>
        public double PelsPerNs { get; set; }
        public double PelsPerDb { get; set; }
        /// <summary>
        /// Rendering color for SkiaSharp, separate from TraceColor below, which uses
        /// System.Drawing.Color and has a JSON key.
        /// </summary>
        public SKColor color { get; set; }

        [JsonProperty("ismultiacquisition")]
        public bool IsMultiAcquisition { get; set; }

        [JsonProperty("iscs220")]
        public bool IsCs220 { get; set; }

        [JsonProperty("cursorPosition")]
        public double CursorPosition { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("xMin")]
        public double XMin { get; set; }

        [JsonProperty("xMax")]
        public double XMax { get; set; }

        [JsonProperty("yMin")]
        public double YMin { get; set; }

        [JsonProperty("yMax")]
        public double YMax { get; set; }

        [JsonProperty("Width")]
        public double Width { get; set; }

        [JsonProperty("Height")]
        public double Height { get; set; }

        [JsonProperty("Center")]
        public double Center { get; set; }

        [JsonProperty("settings")]
        public Settings Settings { get; set; }

        [JsonProperty("events")]
        public TraceEvent[] Events { get; set; }

        [JsonProperty("selectedevent")]
        public TraceEvent SelectedEvent { get; set; }

        [JsonProperty("faulttolerance")]
        public long FaultTolerance { get; set; }

        [JsonProperty("tracecolor")]
        public System.Drawing.Color TraceColor { get; set; }

        [JsonProperty("isvisible")]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Excluded from JSON, so a loaded trace starts with it false.
        /// </summary>
        [JsonIgnore]
        public bool IsAllEventsVisible { get; set; }

        [JsonProperty("isexpanded")]
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Raw samples as integers; no conversion to time or dB is done in this class.
        /// </summary>
        [JsonProperty("data")]
        public int[] Data { get; set; }
    }
}

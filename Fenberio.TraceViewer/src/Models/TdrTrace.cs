using System.Collections.Generic;
using Fenberio.TraceViewer.Interfaces;
using Newtonsoft.Json;

namespace Fenberio.TraceViewer.Models
{
    /// <summary>
    /// One loaded trace file: the TraceMaster header (same JSON keys), the displayed acquisition
    /// and this trace's own viewport state. TheTranslationTime is the per-trace time shift in ns.
    /// </summary>
    public class TdrTrace : TraceMaster, IViewportable
    {
        public void TriggerPropertyChanged(string property)
        {
            RaisePropertyChanged(property);
        }

        [JsonProperty("trace")]
        public Trace Trace { get; set; }

        /// <summary>
        /// All acquisitions of a multi-acquisition file; Trace is the first of them.
        /// </summary>
        [JsonProperty("traces")]
        public List<Trace> Traces { get; set; }

        [JsonProperty("overview")]
        public Trace Overview { get; set; }

        [JsonProperty("ismultiacquisition")]
        public bool IsMultiAcquisition { get; set; }

        [JsonIgnore]
        public string FileNameTrimmed => System.IO.Path.GetFileNameWithoutExtension(FileName ?? string.Empty);

        // Untagged like the same members of Trace, so they serialize under their own names. The
        // Allow flags start as in Trace: time may pan, dB may not, both may zoom.
        public double TheTranslationTime { get; set; }
        public double TheTranslationDb { get; set; }
        public bool AllowTranslationTime { get; set; } = true;
        public bool AllowTranslationDb { get; set; }
        public double TheScaleTime { get; set; }
        public double TheScaleDb { get; set; }
        public bool AllowScaleTime { get; set; } = true;
        public bool AllowScaleDb { get; set; } = true;
        public double PelsPerNs { get; set; }
        public double PelsPerDb { get; set; }

        [JsonIgnore]
        public double TheMinTime => Trace.XMin;
        [JsonIgnore]
        public double TheMaxTime => Trace.XMax;
        [JsonIgnore]
        public double TheMinDb => Trace.YMin;
        [JsonIgnore]
        public double TheMaxDb => Trace.YMax;

        /// <summary>
        /// Height in PDF units of this trace's block in the report: about 900 for the title,
        /// device, cable and table headings, plus about 55 per event row.
        /// </summary>
        public float GetEstimatedHeight()
        {
            return 900 + 55 * (Trace?.Events?.Length ?? 0);
        }
    }
}

/*
 * Serializable project model that keeps its notes and file path itself but reads and writes
 * velocity, unit and traces through the static TraceManager. Vp is stored in decimal form and
 * scaled by a fixed factor for the chosen unit on read. Setting VpUnit converts the stored value
 * back to decimal form. When Vp is assigned before VpUnit, the value read back stays the same: Vp
 * = 149.896 then VpUnit = "m/µs" stores about 0.5 and the getter returns 149.896.
 */
using System.Collections.ObjectModel;
using System.IO;
using Fenberio.TraceViewer.Models;
using Newtonsoft.Json;
using Prism.Mvvm;

namespace TRM.Models
{
    public class Project : BindableBase
    {
        public Project()
        {
            // Clears the shared TraceManager.Vp, so creating any Project resets the velocity for
            // the whole app.
            Vp = null;
        }

        /// <summary>
        /// Vp, VpUnit and Traces live in TraceManager, not in backing fields, so callers raise
        /// their change notifications through this method.
        /// </summary>
        public void TriggerPropertyChanged(string property) => RaisePropertyChanged(property);

        [JsonProperty("vp")]
        public double? Vp
        {
            get
            {
                switch (VpUnit)
                {
                    case "m/µs":
                        // With a stored value of 0.5, "m/µs" reads back as about 149.896.
                        return TraceManager.Vp * 299.79246854782104;
                    case "f/µs":
                        return TraceManager.Vp * 983.5709929466248;
                    case "Decimal":
                    default:
                        // "Decimal", null or any unknown unit returns the stored value unchanged.
                        return TraceManager.Vp;
                }
            }
            set => TraceManager.Vp = value;
        }

        [JsonProperty("vpunit")]
        public string VpUnit
        {
            get => TraceManager.VpUnit;
            set
            {
                TraceManager.VpUnit = value;
                // DisplayVp is taken before any division, formatted to three decimals; a null Vp
                // leaves it null.
                TraceManager.DisplayVp = TraceManager.Vp?.ToString("0.000");
                switch (VpUnit)
                {
                    case "m/µs":
                        {
                            TraceManager.Vp = TraceManager.Vp / 299.79246854782104;
                            break;
                        }
                    case "f/µs":
                        {
                            TraceManager.Vp = TraceManager.Vp / 983.5709929466248;
                            break;
                        }
                }
            }
        }

        [JsonProperty("projectfilepath")]
        public string ProjectFilePath { get; set; }

        [JsonProperty("projectname")]
        public string ProjectName => ProjectFilePath != null ? Path.GetFileNameWithoutExtension(ProjectFilePath) : "New Project";

        [JsonProperty("projectnotes")]
        public string ProjectNotes { get; set; }

        [JsonProperty("headernotes")]
        public string HeaderNotes { get; set; }

        [JsonProperty("footernotes")]
        public string FooterNotes { get; set; }

        [JsonProperty("traces")]
        public ObservableCollection<TdrTrace> Traces => TraceManager.Current.Traces;
    }
}

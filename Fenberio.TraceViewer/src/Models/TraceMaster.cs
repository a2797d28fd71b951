/*
 * JSON-mapped header record for a trace file. It holds file name, date and mode strings plus
 * Device and Cable objects, each bound to a camelCase JSON key.
 */
using Newtonsoft.Json;
using Prism.Mvvm;


namespace Fenberio.TraceViewer.Models
{
	public class TraceMaster : BindableBase
    {
        [JsonProperty("fileName")]
        public string FileName { set; get; }

        [JsonProperty("date")]
        public string Date { set; get; }

        [JsonProperty("tdrMode")]
        public string TdrMode { set; get; }

        [JsonProperty("device")]
        public Device Device { set; get; }

        [JsonProperty("cable")]
        public Cable Cable { set; get; }

    }
}

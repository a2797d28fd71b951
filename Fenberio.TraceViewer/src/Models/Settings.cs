/*
 * Acquisition settings for a trace, mapped to JSON keys; the event dB limit stays a string while
 * gain and pulse width are whole numbers.
 */
using Newtonsoft.Json;

namespace Fenberio.TraceViewer.Models
{
    public class Settings
    {
        public Settings()
        {
        }

        [JsonProperty("eventdBlimit")]
        public string EventdBlimit { get; set; }
        [JsonProperty("unit")]
        public string Unit { get; set; }
        [JsonProperty("gain")]
        public long Gain { get; set; }
        [JsonProperty("pulseWidth")]
        public long PulseWidth { get; set; }
    }
}

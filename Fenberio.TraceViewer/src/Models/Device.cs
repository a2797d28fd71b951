/*
 * JSON-mapped description of an instrument: its model, its serial number, and a nested Version
 * holding app, FPGA, hardware and battery strings, plus a flag that picks a fixed display name.
 */
using Newtonsoft.Json;

namespace Fenberio.TraceViewer.Models
{
    public class Device
    {
        public Device()
        {
        }

        [JsonProperty("iscs220")]
        public bool IsCs220 { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("version")]
        public Version Version { get; set; }

        /// <summary>
        /// Computed from IsCs220 alone and ignoring Model: true gives "CS220", false gives "CS90".
        /// </summary>
        public string DummyModelName => IsCs220 ? "CS220" : "CS90";
    }

    /// <summary>
    /// Inside this namespace, Version names this class rather than System.Version.
    /// </summary>
    public class Version
    {
        public Version()
        {
        }

        [JsonProperty("app")]
        public string App { get; set; }

        [JsonProperty("fpga")]
        public string Fpga { get; set; }

        [JsonProperty("hw")]
        public string Hw { get; set; }

        [JsonProperty("battery")]
        public string Battery { get; set; }
    }
}

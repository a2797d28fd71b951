/*
 * Holds a cable's name, Vp, loss and type for JSON, plus two display-only strings that
 * serialization skips.
 */
using Newtonsoft.Json;
using Prism.Mvvm;

namespace Fenberio.TraceViewer.Models
{
    public class Cable : BindableBase
    {
        #region DataBindings
        /// <summary>
        /// Setters here raise no notification, so callers invoke this after changing a property to
        /// refresh bindings.
        /// </summary>
        public void TriggerPropertyChanged(string property)
        {
            RaisePropertyChanged(property);
        }
        #endregion

        public Cable()
        {
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("vp")]
        public double Vp { get; set; }

        [JsonIgnore]
        public string DisplayVp { get; set; }

        [JsonIgnore]
        public string VpUnit { get; set; }

        [JsonProperty("loss")]
        public long Loss { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

}

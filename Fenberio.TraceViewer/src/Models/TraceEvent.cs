/*
 * Model for one event marker on a trace, mapped to JSON by Newtonsoft attributes and bound to the
 * UI through Prism's BindableBase. The stored position TimeToEvent is relative to the owning
 * trace, while TimeToEventAdjusted shifts it by that trace's TheTranslationTime, and TraceManager
 * sorts and numbers events by that adjusted value. The color getters pick resources from the
 * running Application according to EventType. Only IsBusy and DeleteMarkerColor raise change
 * notifications when set.
 */
using System;
using Prism.Mvvm;
using Fenberio.TraceViewer.Extensions;
using Fenberio.TraceViewer.Events;
using Newtonsoft.Json;
using Color = System.Drawing.Color;

namespace Fenberio.TraceViewer.Models
{
    public class TraceEvent : BindableBase
    {
        [JsonIgnore]
        private Color _EventColor;

        [JsonIgnore]
        private bool _IsBusy;

        /// <summary>
        /// Lets callers raise PropertyChanged for the plain auto-properties, which do not notify
        /// when set.
        /// </summary>
        public void TriggerPropertyChanged(string property)
		{
            RaisePropertyChanged(property);
		}
            
        /// <summary>
        /// Back-reference to the owning trace, left out of JSON. When it is null, the adjusted time
        /// equals the raw time.
        /// </summary>
        [JsonIgnore]
        public TdrTrace Trace { set; get; }

        [JsonProperty("type")]
        public string Event { set; get; }

        [JsonProperty("xpos")]
        public double TimeToEvent { set; get; }

        [JsonProperty("ypos")]
        public double YPos { set; get; }

        /// <summary>
        /// Raw time plus the owning trace's translation. For example, TimeToEvent 10 with
        /// translation -2 reads 8, and setting 8 stores 10 back. With no Trace the offset is 0.
        /// </summary>
        [JsonIgnore]
        public double TimeToEventAdjusted
        {
            set
            {
                TimeToEvent = value - (Trace?.TheTranslationTime ?? 0);
            }
            get
            {
                return TimeToEvent + (Trace?.TheTranslationTime ?? 0);
            }
        }

        [JsonProperty("returnloss")]
        public double ReturnLoss { set; get; }

        [JsonProperty("eventtype")]
        public int EventType { set; get; }

        /// <summary>
        /// EventType 0 highlights the undimensional pair and 1 highlights the dimensional pair. Any
        /// other value shows a white background and black text in both pairs. Each get looks the
        /// color up in Application resources again.
        /// </summary>
        [JsonIgnore]
        public Xamarin.Forms.Color UnDimensionalBackColor
        {
            get
            {
                return EventType == 0 ? (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"] : (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryWhite"];
            }
        }

        [JsonIgnore]
        public Xamarin.Forms.Color UnDimensionalTextColor
        {
            get
            {
                return EventType == 0 ? (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryWhite"] : (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryBlack"];
            }
        }

        [JsonIgnore]
        public Xamarin.Forms.Color DimensionalBackColor
        {
            get
            {
                return EventType == 1 ? (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"] : (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryWhite"];
            }
        }

        [JsonIgnore]
        public Xamarin.Forms.Color DimensionalTextColor
        {
            get
            {
                return EventType == 1 ? (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryWhite"] : (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryBlack"];
            }
        }

        public Color EventColor
        {
            set
            {
                _EventColor = value;
            }
            get
            {
                return _EventColor;
            }
        }

        [JsonProperty("isuserdefined")]
        public bool IsUserDefined { set; get; }

        [JsonProperty("iseoc")]
        public bool IsEOC { set; get; }

        [JsonProperty("isboc")]
        public bool IsBOC { set; get; }

        [JsonProperty("iscursor")]
        public bool IsCursor { set; get; }

        [JsonProperty("isvisible")]
        public bool IsVisible { get; set; }

        [JsonProperty("showdetails")]
        public bool ShowDetails { get; set; }

        public int Index { set; get; }

		public double Db { get; set; }

		public string _name { set; get; }
        /// <summary>
        /// Falls back to an index marker when _name is null. For example, Index 3 with Event "X"
        /// gives "[3] (X)", and a null or empty Event gives "[3] ".
        /// </summary>
        public string Name {            
            get
            {
                string marker = string.Format("[{0}] ", Index);
                if (Event != null && Event != string.Empty)
                    marker += "(" + Event + ")";
                return _name ?? marker;
            }
        }

        public bool IsBusy { get { return _IsBusy; } set { SetProperty(ref _IsBusy, value); } }

        /// <summary>
        /// Initialised per instance from Application resources, so PrimaryBlack must exist there
        /// whenever an instance is constructed.
        /// </summary>
        [JsonIgnore]
        Color _DeleteMarkerColor = (Color)(Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryBlack"];
        public Color DeleteMarkerColor { get { return _DeleteMarkerColor; } set { SetProperty(ref _DeleteMarkerColor, value); } }
    }
}

using Prism.Events;

namespace TRM.Events
{
    /// <summary>
    /// Represents a class that represents a model to contain the system setting events data  
    /// </summary>
    public class SystemSettingData
    {
        /// <summary>
        /// Gets or sets a value indicating whether all tips are enabled.
        /// </summary>
        public bool AllTipsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Feet Units are selected.
        /// </summary>
        public bool IsUnitsFeet { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Metres Units are selected.
        /// </summary>
        public bool IsUnitsMetres { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the Nanoseconds Units are selected.
        /// </summary>
        public bool IsUnitsNanoseconds { get; set; }

        /// <summary>
        /// Gets or sets a value (flag) indicating whether the gridlines should be shown in the traceviewer.
        /// </summary>
        public bool ShowGridlines { get; set; }

        /// <summary>
        /// Gets or sets the X-Axis Label Count value.
        /// </summary>
        public string XLabelCount { get; set; }
    }

    /// <summary>
    /// Published with the system settings data when the settings change.
    /// </summary>
    public class SystemSettingEvent : PubSubEvent<SystemSettingData>
    { }
}

namespace Fenberio.TraceViewer.Interfaces
{
    public interface IViewportable
    {
        // Initial translation values.
        double TheTranslationTime { get; set; }
        double TheTranslationDb { get; set; }

        // Indicates if view is allowed to be translated in real-time.
        bool AllowTranslationTime { get; set; }
        bool AllowTranslationDb { get; set; }

        // Initial zoom values.
        double TheScaleTime { get; set; }
        /// <summary>
        /// Scale and translation set the starting viewport; the Allow flags only decide whether
        /// gestures may change them afterwards.
        /// </summary>
        double TheScaleDb { get; set; }

        // Indicates if view is allowed to be zoomed in real-time.
        bool AllowScaleTime { get; set; }
        bool AllowScaleDb { get; set; }

        // The extrapolation of the min and max data values in order
        // to correctly fit the data on the screen.
        double TheMinTime { get; }
        /// <summary>
        /// Read-only because these are derived from the data, with margin added so the extremes
        /// stay visible.
        /// </summary>
        double TheMaxTime { get; }
        double TheMinDb { get; }
        double TheMaxDb { get; }

        // The ratio of pixels per x and y values.
        double PelsPerNs { get; set; }   // ns
        double PelsPerDb { get; set; }   // db
    }
}

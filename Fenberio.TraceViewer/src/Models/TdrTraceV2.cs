using System.Collections.Generic;

namespace Fenberio.TraceViewer.Models
{
    /// <summary>
    /// The second trace file format (device.iscs220 true), read only to be converted into a
    /// TdrTrace. Header keys are TraceMaster's; the viewport keys are those of Trace. Json.NET
    /// matches keys to member names ignoring case, so "isvisible" fills Isvisible.
    /// </summary>
    public class TdrTraceV2 : TraceMaster
    {
        public double TheTranslationTime { get; set; }
        public double TheTranslationDb { get; set; }
        public bool AllowTranslationTime { get; set; }
        public bool AllowTranslationDb { get; set; }
        public double TheScaleTime { get; set; }
        public double TheScaleDb { get; set; }
        public bool AllowScaleTime { get; set; }
        public bool AllowScaleDb { get; set; }
        public double PelsPerNs { get; set; }
        public double PelsPerDb { get; set; }

        public TdrTraceV2Trace Trace { get; set; }
    }

    /// <summary>
    /// The acquisitions of a V2 file: one Detail (with an Overview), or several Details each
    /// covering part of the time range. Each segment has the keys of Trace (xMin, xMax, yMin,
    /// yMax, Center, data).
    /// </summary>
    public class TdrTraceV2Trace
    {
        public bool IsMultiAcquisition { get; set; }
        public Trace Detail { get; set; }
        public List<Trace> Details { get; set; }
        public Trace Overview { get; set; }
        public string Notes { get; set; }
        public List<Event> Events { get; set; }
    }

    /// <summary>
    /// A V2 event, under the JSON keys of TraceEvent (type, xpos, returnloss, eventtype, iseoc,
    /// iscursor, isvisible), with its colour as an A/R/G/B object.
    /// </summary>
    public class Event
    {
        public string Type { get; set; }
        public double XPos { get; set; }
        public string Name { get; set; }
        public double Db { get; set; }
        public double Returnloss { get; set; }
        public int Eventtype { get; set; }
        public bool Iseoc { get; set; }
        public bool Iscursor { get; set; }
        public bool Isvisible { get; set; }
        public EventColor EventColor { get; set; } = new EventColor();
    }

    public class EventColor
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
    }
}

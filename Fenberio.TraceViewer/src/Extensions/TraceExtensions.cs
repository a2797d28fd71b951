/*
 * Converts a stored TdrTraceV2 into the TdrTrace display model. The pan and zoom settings are
 * copied onto the model and onto every Models.Trace it builds. Missing device, cable and date
 * values get fallbacks, and the file name comes from preferences. One Trace is built per
 * acquisition detail, or one from the single detail plus an optional overview. Events are then
 * filtered against the first trace's X range and numbered by TraceManager.OrderEvents.
 */
using Fenberio.TraceViewer.Constants;
using Fenberio.TraceViewer.Models;

using Prism.Events;

using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Essentials;

using Color = System.Drawing.Color;


namespace Fenberio.TraceViewer.Extensions
{
	public static class TraceExtensions
    {
		/// <summary>
		/// Builds the display model from the stored data. The first entry in Traces becomes the
		/// main Trace, so a file with several acquisitions and no details will throw.
		/// </summary>
		public static TdrTrace Convert(this TdrTraceV2 data)
		{
			var trace = new TdrTrace
			{
				TheTranslationTime = data.TheTranslationTime,
				TheTranslationDb = data.TheTranslationDb,
				AllowTranslationTime = data.AllowTranslationTime,
				AllowTranslationDb = data.AllowTranslationDb,
				TheScaleTime = data.TheScaleTime,
				TheScaleDb = data.TheScaleDb,
				AllowScaleTime = data.AllowScaleTime,
				AllowScaleDb = data.AllowScaleDb,
				PelsPerNs = data.PelsPerNs,
				PelsPerDb = data.PelsPerDb
			};

			// A missing device or cable is replaced by the values from DummyData, so later code
			// can read these without null checks.
			trace.Device = data.Device ?? DummyData.GetDummyDevice();
			trace.Cable = data.Cable ?? DummyData.GetDummyCable();
			// The name is not read from the data. It is the value saved under the "LastFileName"
			// preference, or the literal default when nothing has been saved.
			trace.FileName = Preferences.Get("LastFileName", "TV220E.tdr");
			// Without a stored date, the current local time is used, formatted with the full date
			// and time pattern "F".
			trace.Date = data.Date ?? DateTime.Now.ToString("F");
			trace.IsMultiAcquisition = data.Trace.IsMultiAcquisition;
			var traces = new List<Models.Trace>();
			if (data.Trace.IsMultiAcquisition) {
				foreach (var detail in data.Trace.Details) {
					// Each acquisition gets fixed Y values (YMin 0, YMax and Height 0x0fff, Center
					// 0x07ff) rather than values from the detail. Only X comes from the data, so
					// XMin 20 and XMax 220 give Width 200.
					traces.Add(new Models.Trace {
						XMin = detail.XMin,
						XMax = detail.XMax,
						YMin = 0,
						YMax = 0x0fff,
						Center = 0x07ff,
						Data = detail.Data,
						Width = detail.XMax - detail.XMin,
						Height = 0x0fff,
						TheTranslationTime = data.TheTranslationTime,
						TheTranslationDb = data.TheTranslationDb,
						AllowTranslationTime = data.AllowTranslationTime,
						AllowTranslationDb = data.AllowTranslationDb,
						TheScaleTime = data.TheScaleTime,
						TheScaleDb = data.TheScaleDb,
						AllowScaleTime = data.AllowScaleTime,
						AllowScaleDb = data.AllowScaleDb,
						PelsPerNs = data.PelsPerNs,
						PelsPerDb = data.PelsPerDb
					});
				}
			} else {
				// A single acquisition keeps its own Y range. For example, YMin 100 and YMax 900
				// give Height 800.
				traces.Add(new Models.Trace
				{
					XMin = data.Trace.Detail.XMin,
					XMax = data.Trace.Detail.XMax,
					YMin = data.Trace.Detail.YMin,
					YMax = data.Trace.Detail.YMax,
					Center = data.Trace.Detail.Center,
					Data = data.Trace.Detail.Data,
					Width = data.Trace.Detail.XMax - data.Trace.Detail.XMin,
					Height = data.Trace.Detail.YMax - data.Trace.Detail.YMin,
					TheTranslationTime = data.TheTranslationTime,
					TheTranslationDb = data.TheTranslationDb,
					AllowTranslationTime = data.AllowTranslationTime,
					AllowTranslationDb = data.AllowTranslationDb,
					TheScaleTime = data.TheScaleTime,
					TheScaleDb = data.TheScaleDb,
					AllowScaleTime = data.AllowScaleTime,
					AllowScaleDb = data.AllowScaleDb,
					PelsPerNs = data.PelsPerNs,
					PelsPerDb = data.PelsPerDb
				});
				// An overview is read only for files with a single acquisition, and only when it
				// has samples.
				if (data.Trace.Overview != null && data.Trace.Overview.Data.Any()) {
					// FaultTolerance is set here only, on the overview, and not on the main
					// traces.
					trace.Overview = new Models.Trace {
						XMin = data.Trace.Overview.XMin,
						XMax = data.Trace.Overview.XMax,
						YMin = data.Trace.Overview.YMin,
						YMax = data.Trace.Overview.YMax,
						Center = data.Trace.Overview.Center,
						Data = data.Trace.Overview.Data,
						Width = data.Trace.Overview.XMax - data.Trace.Overview.XMin,
						Height = data.Trace.Overview.YMax - data.Trace.Overview.YMin,
						TheTranslationTime = data.TheTranslationTime,
						TheTranslationDb = data.TheTranslationDb,
						AllowTranslationTime = data.AllowTranslationTime,
						AllowTranslationDb = data.AllowTranslationDb,
						TheScaleTime = data.TheScaleTime,
						TheScaleDb = data.TheScaleDb,
						AllowScaleTime = data.AllowScaleTime,
						AllowScaleDb = data.AllowScaleDb,
						PelsPerNs = data.PelsPerNs,
						PelsPerDb = data.PelsPerDb,
						FaultTolerance = 3000
					};
				}
			}
			trace.Traces = traces;
			// Trace and Traces[0] are the same object, so the notes and events set below also show
			// up in the list.
			trace.Trace = traces.First();

			// Notes are attached only to the first trace, even when there are several
			// acquisitions.
			trace.Trace.Notes = data.Trace.Notes;

			trace.Trace.Width = trace.Trace.XMax - trace.Trace.XMin;
			trace.Trace.Height = trace.Trace.YMax - trace.Trace.YMin;

			var events = new List<TraceEvent>();
			// Events are assigned only in this branch, so without stored events the Trace keeps
			// whatever Events value it was created with.
			if (data.Trace.Events != null)
			{
				// The explicit Event type in the loop casts each stored element.
				foreach (Event traceEvent in data.Trace.Events)
				{
					// Keeps only events that are visible, have a type and are not cursors. An
					// event sitting exactly on the trace ends is dropped as well.
					if (traceEvent.Isvisible && !traceEvent.Iscursor
						&& traceEvent.Type != null && traceEvent.XPos > trace.Trace.XMin
						&& traceEvent.XPos < trace.Trace.XMax)
					{
						// The stored colour is copied channel by channel into a
						// System.Drawing.Color. The name goes straight into the _name field.
						events.Add(new TraceEvent
						{
							Event = traceEvent.Type,
							TimeToEvent = traceEvent.XPos,
							_name = traceEvent.Name,
							Db = traceEvent.Db,
							ReturnLoss = traceEvent.Returnloss,
							EventType = traceEvent.Eventtype,
							IsEOC = traceEvent.Iseoc,
							IsVisible = traceEvent.Isvisible,
							EventColor = Color.FromArgb(traceEvent.EventColor.A,
								traceEvent.EventColor.R, traceEvent.EventColor.G,
								traceEvent.EventColor.B)
						});
					}
				}
				// Sorting gives each event its 1-based Index, which is what Name shows.
				TraceManager.OrderEvents(trace, ref events);
				// The sorted list is stored as a new array.
				trace.Trace.Events = events.ToArray();
			}

			return trace;
        }
	}
}

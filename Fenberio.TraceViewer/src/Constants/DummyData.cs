/*
 * Builds fixed, hard-coded device, cable and settings objects, and a trace file name. The file
 * name is taken from the last path that the file-picker service reports, resolved through
 * DependencyService. Otherwise a fixed default name is returned. Each call creates new objects, so
 * callers never share an instance.
 */
using System;
using Common;
using Common.DependencyServiceInterfaces;
using Fenberio.TraceViewer.ViewModels;
using Xamarin.Forms;

namespace Fenberio.TraceViewer.Constants
{
    public static class DummyData
    {
        public static Models.Device GetDummyDevice()
        {
            return new Models.Device()
            {
                Model = "TV220E",
                SerialNumber = "",
                Version = new Models.Version()
                {
                    App = "1.0.5.9",
                    Fpga = "0.0.0.1",
                    Hw = "0.0.0.1",
                    Battery = "9.14"
                }
            };
        }

        public static Models.Cable GetDummyCable()
        {
            return new Models.Cable()
            {
                Name = "Dummy Cable",
                Vp = 0.82,
                Loss = 15,
                Type = "normal"
            };
        }

        public static Models.Settings GetDummySetting()
        {
            return new Models.Settings()
            {
                EventdBlimit = "",
                Gain = 15,
                PulseWidth = 25,
                Unit = "ns"
            };
        }

        public static string GetDummyFileName()
        {
            var last = DependencyService.Get<ITraceFilePickerService>().GetLastPickedPath();
            if (!string.IsNullOrEmpty(last))
            {
                // For example, "/traces/run1.tdr" yields "run1.tdr". A path ending in a separator
                // yields an empty name, which falls through to the default.
                var name = System.IO.Path.GetFileName(last);
                if (!string.IsNullOrEmpty(name)) return name;
            }
            return "TV220E.tdr";
        }

        /// <summary>
        /// True gives "CS220"; false gives "CS90".
        /// </summary>
        public static string GetModelName(bool IsCS220)
        {
            return IsCS220 ? "CS220" : "CS90";
        }
    }
}

using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Fenberio.TraceViewer.DbModels
{
    /// <summary>
    /// A log entry with its lines unpacked; LogUtil converts it to and from LogModel.
    /// </summary>
    public class LogDataModel
    {
        public int LogId { get; set; }
        public string LogTitle { get; set; }
        public DateTime LogDate { get; set; }
        public List<Logs> Logs { get; set; }
    }

    /// <summary>
    /// One line of a log entry. StatusId is 200 for success, 401 for failure and 500 for detail.
    /// </summary>
    public class Logs
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public int StatusId { get; set; }

        [JsonIgnore]
        public Color TxtColor => StatusId == 200 ? Color.Green : StatusId == 401 ? Color.Red : Color.Black;
    }
}

using System;
using SQLite;

namespace Fenberio.TraceViewer.DbModels
{
    /// <summary>
    /// One stored log entry (table LogModel); Logs holds the JSON of its List&lt;Logs&gt;.
    /// </summary>
    public class LogModel
    {
        [PrimaryKey, AutoIncrement]
        public int LogId { get; set; }
        public string LogTitle { get; set; }
        public DateTime LogDate { get; set; }
        public string Logs { get; set; }
    }
}

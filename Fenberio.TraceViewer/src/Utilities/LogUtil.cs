/*
 * Stores and reads trace-load log records in the local SQLite database. Each record's list of Logs
 * entries is saved as one JSON string column and turned back into a list when read.
 */
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenberio.TraceViewer.Utilities
{
	public static class LogUtil
	{
		/// <summary>
		/// Static so the last query result stays held between calls; GetLogs overwrites it each
		/// time.
		/// </summary>
		private static List<LogModel> logModels;

		public static async Task<List<LogDataModel>> GetLogs()
		{
			var logDataModels = new List<LogDataModel>();
			var task = new TaskCompletionSource<List<LogDataModel>>();

			using (var db = DependencyService.Get<ISqlite>().GetConnection())
			{
				logModels = db.Query<LogModel>("SELECT * FROM LogModel");
			}

			foreach (var item in logModels)
			{
				logDataModels.Add(new LogDataModel()
				{
					LogDate = item.LogDate,
					LogTitle = item.LogTitle,
					LogId = item.LogId,
					Logs = JsonConvert.DeserializeObject<List<Logs>>(item.Logs)
				});
			}

			// The completion source is finished at once, so the await below returns immediately
			// with the list already built.
			task?.TrySetResult(logDataModels);
			await task.Task;

			return logDataModels;
		}

		public static void AddLog(LogDataModel log)
		{
			try
			{
				// LogId is not copied; only date, title and the serialized entries are written.
				var logModel = new LogModel()
				{
					LogDate = log.LogDate,
					LogTitle = log.LogTitle,
					Logs = JsonConvert.SerializeObject(log.Logs)
				};

				using (var db = DependencyService.Get<ISqlite>().GetConnection())
				{
					db.Insert(logModel);
				}
			}
			catch (Exception ex)
			{
				// Any failure while serializing or inserting is only written to the console; the
				// caller gets no error.
				Console.WriteLine(ex.Message);
			}
		}
	}
}

/*
 * Converts projects to and from JSON with Json.NET and records each load attempt in the log store.
 * Both directions ignore null values. Loading also ignores JSON properties with no matching
 * member, rebuilds trace-event references and stamps the file path on the result.
 */
using System;
using System.Collections.Generic;
using Fenberio.TraceViewer.Utilities;
using Newtonsoft.Json;
using TRM.Models;

namespace TRM.Utilities
{
    public static class ProjectUtil
    {
        /// <summary>
        /// Null-valued properties are left out of the JSON.
        /// </summary>
        public static string GetProjectJson(Project project)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore, //ignore if value is null
                MissingMemberHandling = MissingMemberHandling.Ignore//ignore if some items are missing

            };
            return JsonConvert.SerializeObject(project, settings);
        }
        /// <summary>
        /// Doesn't throw on a failed load. Any exception, including a null result that makes the
        /// path assignment throw, is logged with status 401 and the message, and an empty Project
        /// is returned. A successful load is logged with status 200.
        /// </summary>
        public static Project GetProject(ProjectFileInfo projectFileInfo)
        {
            var logModel = new Fenberio.TraceViewer.DbModels.LogDataModel();
            logModel.LogTitle = "Open TRW File";
            logModel.LogDate = DateTime.Now;
            List<Fenberio.TraceViewer.DbModels.Logs> logsData = new List<Fenberio.TraceViewer.DbModels.Logs>();
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore, //ignore if value is null
                    MissingMemberHandling = MissingMemberHandling.Ignore//ignore if some items are missing

                };
                Project project = JsonConvert.DeserializeObject<Project>(projectFileInfo.Json, settings);
                // This runs before the success entry is logged, so an exception here also counts
                // as an unsuccessful load.
                TraceUtil.UpdateAllTraceEventReferences();
                project.ProjectFilePath = projectFileInfo.Path;

                var logsSuccessData = new Fenberio.TraceViewer.DbModels.Logs();
                logsSuccessData.Key = "Status:";
                logsSuccessData.Value = "Successful";
                logsSuccessData.StatusId = 200;
                logsData.Add(logsSuccessData);

                logModel.Logs = logsData;
                LogUtil.AddLog(logModel);

                return project;
            }
            catch (Exception ex)
            {
                var logsErrorData = new Fenberio.TraceViewer.DbModels.Logs();
                logsErrorData.Key = "Status:";
                logsErrorData.Value = "UnSuccessful";
                logsErrorData.StatusId = 401;
                logsData.Add(logsErrorData);

                var logsExceptionData = new Fenberio.TraceViewer.DbModels.Logs();
                logsExceptionData.Key = "Exception:";
                logsExceptionData.Value = ex.Message;
                logsExceptionData.StatusId = 401;
                logsData.Add(logsExceptionData);

                logModel.Logs = logsData;
                LogUtil.AddLog(logModel);

                // The message is also written to the console.
                Console.WriteLine(ex.Message);

                return new Project();
                
            }


        }
    }
}

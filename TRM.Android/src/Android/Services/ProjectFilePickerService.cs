/*
 * Saves and opens TRW project files on Android through the system document picker, and can also
 * write a project straight into a TRWe folder in internal storage. Save and Open each create a new
 * static TaskCompletionSource, launch a create or open document intent on MainActivity.Instance
 * with their own request code, and then wait on that completion source. A second call made before
 * the first resolves replaces the static field. Picked paths are kept in the static LastPickedPath
 * and persisted under the LastFileName preference, which GetLastPickedPath reads back. Failures
 * inside Save, Open and SaveToDocument are caught and logged through LogUtil rather than thrown.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Widget;
using Common.DependencyServiceInterfaces;
using Java.IO;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Utilities;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using TRM.Droid.Constants;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(TRM.Android.Services.ProjectFilePickerService))]
namespace TRM.Android.Services
{
    public class ProjectFilePickerService : IProjectFilePickerService
    {
        /// <summary>
        /// Public and static, and nothing in this class completes it, so each await below resumes
        /// only when its result is set from outside the class.
        /// </summary>
        public static TaskCompletionSource<byte[]> FilePickerCompletion;

        public static string LastPickedPath { get; set; }

        public async Task<string> Save(string filePath, string projectJson)
        {
            LastPickedPath = null;
            try
            {
                FilePickerCompletion = new TaskCompletionSource<byte[]>();

                var fileIntent = new Intent();

                fileIntent.SetType("application/octet-stream");
                fileIntent.PutExtra(Intent.ExtraAllowMultiple, false);
                fileIntent.PutExtra(Intent.ExtraTitle, "New Project " + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss") + ".trw");
                fileIntent.SetAction(Intent.ActionCreateDocument);
                // The JSON is passed in the DataToWrite preference rather than in the intent, so
                // it stays stored until the next save overwrites it.
                Preferences.Set("DataToWrite", projectJson);
                TRM.Droid.MainActivity.Instance.StartActivityForResult(Intent.CreateChooser(fileIntent, "Save TRW Project File"), RequestCodeConstants.FilePickerSaveRequestCode);
                // Suspends until FilePickerCompletion gets a result, exception or cancellation; an
                // exception or a cancellation ends in the catch below with a null return.
                byte[] bytes = await FilePickerCompletion.Task;
                FilePickerCompletion = null;
                // The returned path is copied from TraceFilePickerService.LastPickedPath, not from
                // this class's own property, and is then persisted as LastFileName.
                LastPickedPath = TraceFilePickerService.LastPickedPath;
                Preferences.Set("LastFileName", LastPickedPath);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);

                //Init Model
                LogDataModel _logModel = new LogDataModel();
                _logModel.LogTitle = "Save TRW Error";
                _logModel.LogDate = DateTime.Now;

                //Init Logs
                List<Logs> _logs = new List<Logs>();
                _logs.Add(new Logs { Key = "Status:", Value = "Failed", StatusId = 401 }); // Error
                _logs.Add(new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 });

                _logModel.Logs = _logs;
                LogUtil.AddLog(_logModel);
            }

            return LastPickedPath;

        }
        public async Task<string> Open(string filePath)
        {
            LastPickedPath = null;
            try
            {
                FilePickerCompletion = new TaskCompletionSource<byte[]>();
                Intent fileIntent = new Intent();

                fileIntent.SetType("application/octet-stream");
                fileIntent.AddCategory(Intent.CategoryOpenable);
                fileIntent.PutExtra(Intent.ExtraAllowMultiple, false);
                fileIntent.SetAction(Intent.ActionOpenDocument);
                TRM.Droid.MainActivity.Instance.StartActivityForResult(Intent.CreateChooser(fileIntent, "Select TRW Project File"), RequestCodeConstants.FilePickerSelectRequestCode); //does not support multi file yet
                byte[] bytes = await FilePickerCompletion.Task;
                // If the completion carries a null array, GetString throws, so the catch logs it
                // and Open returns LastPickedPath instead of file content.
                string response = Encoding.Default.GetString(bytes);
                FilePickerCompletion = null;
                // This persists the static LastPickedPath, which Open reset to null and never sets
                // again, so it holds a name only if something else set it during the await.
                Preferences.Set("LastFileName", LastPickedPath); ;
                return response;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                //Init Model
                LogDataModel _logModel = new LogDataModel();
                _logModel.LogTitle = "Open TRW Error";
                _logModel.LogDate = DateTime.Now;

                //Init Logs
                List<Logs> _logs = new List<Logs>();
                _logs.Add(new Logs { Key = "Status:", Value = "Failed", StatusId = 401 }); // Error
                _logs.Add(new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 });

                _logModel.Logs = _logs;
                LogUtil.AddLog(_logModel);
            }

            // Reached only after a failure; LastPickedPath was reset at entry, so this is null
            // unless the static property changed meanwhile.
            return LastPickedPath;
        }
        public string GetLastPickedPath()
        {
            // Yields an empty string, not null, when LastFileName was never stored, and also
            // overwrites the static property with that value.
            LastPickedPath = Preferences.Get("LastFileName", string.Empty);
            return LastPickedPath;
        }

        public async Task<string> SaveToDocument(string fileName, string fileJson)
        {
            // Starting from the current LastPickedPath means a failed write returns the previous
            // path unchanged.
            string ReturnPath = LastPickedPath;

            //Init Model
            LogDataModel logModel = new LogDataModel();
            logModel.LogTitle = "Save TRW File";
            logModel.LogDate = DateTime.Now;

            //Init Logs
            List<Logs> logs = new List<Logs>();

            try
            {
                string rootDirectoryPath = string.Empty;
                Context context = Application.Context;
                // The .trw extension is always appended, so for example fileName Report becomes
                // Report.trw.
                string outputFile = fileName + ".trw";
                rootDirectoryPath = TRM.Droid.Util.AndroidUtil.GetInternalStorageDirectoryPath(context);
                string folderPath = System.IO.Path.Combine(rootDirectoryPath, "TRWe");
                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }
                Java.IO.File file = TRM.Droid.Util.AndroidUtil.GetNextFileName(folderPath, outputFile);
                file.CreateNewFile();
                file.Mkdir();

                FileWriter writer = new FileWriter(file);
                try
                {
                    writer.Write(fileJson);
                    writer.Flush();
                }
                finally
                {
                    writer.Close();
                }

                Toast.MakeText(context, "Saved to Files", ToastLength.Short).Show();
                await Task.Delay(1);
                ReturnPath = file.Path;
                //Save up Logs
                logs.Add(new Logs { Key = "Status:", Value = "Saved to Files.", StatusId = 200 }); //Successful
                logs.Add(new Logs { Key = "File Saved:", Value = file.Name, StatusId = 500 });

            }
            catch (Exception ex)
            {
                // A failure adds only this exception entry, and the single AddLog call below runs
                // for both outcomes.
                logs.Add(new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 });
                System.Console.WriteLine(ex.Message);
            }
            logModel.Logs = logs;

            //Pass it on to LogUtil to handle saving
            LogUtil.AddLog(logModel);

            return ReturnPath;
        }
    }
}

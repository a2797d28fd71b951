/*
 * Implements the trace file picker for Android. Save and Open launch a create-document or
 * get-content intent on MainActivity.Instance, wait on the static FilePickerCompletion, and log
 * any failure through LogUtil instead of throwing. The last picked path lives in the static
 * LastPickedPath and in the LastFileName preference, which GetLastPickedPath reads back.
 * ProjectFilePickerService.Save also reads this class's LastPickedPath as its result. WriteText
 * instead writes text directly into a TRWe folder under internal storage.
 */
using Android.App;
using Android.Content;
using Common.DependencyServiceInterfaces;
using Java.IO;
using Java.Lang;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Utilities;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using TRM.Droid.Constants;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(TRM.Android.Services.TraceFilePickerService))]
namespace TRM.Android.Services
{
    public class TraceFilePickerService : ITraceFilePickerService
    {
        /// <summary>
        /// Public and static, and no code in this class completes it, so each await below resumes
        /// only when its result is set from outside the class; each new call replaces it.
        /// </summary>
        public static TaskCompletionSource<byte[]> FilePickerCompletion;

        public static string LastPickedPath { get; set; }

        public async Task<string> Save(string filePath, string traceJson)
        {
            LastPickedPath = null;

            try
            {
                FilePickerCompletion = new TaskCompletionSource<byte[]>();

                var fileIntent = new Intent();

                fileIntent.SetType("application/octet-stream");
                fileIntent.PutExtra(Intent.ExtraAllowMultiple, false);
                // The data goes into the intent as UTF-8 bytes, as MainActivity writes the document.
                fileIntent.PutExtra("DataToWrite", Encoding.UTF8.GetBytes(traceJson)); //does not support multi file yet
                // Unlike the project save, no ExtraTitle is given, so the picker offers no
                // suggested file name.
                fileIntent.SetAction(Intent.ActionCreateDocument);
                // MainActivity writes the created document from this preference.
                Preferences.Set("DataToWrite", traceJson);

                TRM.Droid.MainActivity.Instance.StartActivityForResult(Intent.CreateChooser(fileIntent, "Save Trace File"), RequestCodeConstants.SaveTraceRequestCode);
                // Suspends until FilePickerCompletion is completed; a fault or a cancellation is
                // caught below and logged.
                byte[] bytes = await FilePickerCompletion.Task;
                FilePickerCompletion = null;
                // Persists the static LastPickedPath, which was reset to null at entry and is not
                // set in this method, so it holds a name only if it was set elsewhere during the
                // await.
                Preferences.Set("LastFileName", LastPickedPath); ;


            }
            catch (System.Exception ex)
            {
                //Init Model
                LogDataModel _logModel = new LogDataModel();
                _logModel.LogTitle = "TDR Save Error";
                _logModel.LogDate = DateTime.Now;

                //Init Logs
                List<Logs> _logs = new List<Logs>();
                _logs.Add(new Logs { Key = "Status:", Value = "Failed", StatusId = 401 }); // Error
                _logs.Add(new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 });

                _logModel.Logs = _logs;
                LogUtil.AddLog(_logModel);
            }


            // Returns LastPickedPath after both success and failure, so the caller gets a path or
            // null, never the saved data.
            return LastPickedPath;

        }
        public async Task<string> Open(string filePath)
        {
            LastPickedPath = null;
            try
            {
                FilePickerCompletion = new TaskCompletionSource<byte[]>();
                // ActionGetContent, unlike the project picker's ActionOpenDocument, asks for a
                // one-off copy of the content rather than a document the app keeps access to.
                Intent fileIntent = new Intent(Intent.ActionGetContent);

                fileIntent.SetType("application/octet-stream");
                fileIntent.AddCategory(Intent.CategoryOpenable);
                fileIntent.PutExtra(Intent.ExtraAllowMultiple, false);
                fileIntent.SetAction(Intent.ActionGetContent);
                TRM.Droid.MainActivity.Instance.StartActivityForResult(Intent.CreateChooser(fileIntent, "Select Trace File"), RequestCodeConstants.SelectTraceRequestCode); //does not support multi file yet
                byte[] bytes = await FilePickerCompletion.Task;
                // A null byte array makes GetString throw, which leads to the catch and a null
                // result; on success the decoded text, not a path, is returned.
                string response = Encoding.Default.GetString(bytes);
                FilePickerCompletion = null;
                Preferences.Set("LastFileName", LastPickedPath); ;
                return response;
            }
            catch (System.Exception ex)
            {
                //Init Model
                LogDataModel _logModel = new LogDataModel();
                _logModel.LogTitle = "TDR Open Error";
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
        public string GetLastPickedPath()
        {
            // Yields an empty string when LastFileName was never stored, and also replaces the
            // static property with that value.
            LastPickedPath = Preferences.Get("LastFileName", string.Empty);
            return LastPickedPath;
        }

        public void OpenFolder(string folderPath)
        {
        }

        [Obsolete]
        public async Task<string> WriteText(string fileJson, string fileName)
        {
            // No try/catch here, so any I/O exception ends the returned task with that exception
            // for the caller.
            string rootDirectoryPath = string.Empty;
            string outputDirectory = "TRWe";
            Context context = Application.Context;
            // No extension is appended, so fileName is used exactly as given.
            string outputFile = fileName;
            rootDirectoryPath = TRM.Droid.Util.AndroidUtil.GetInternalStorageDirectoryPath(context);
            string folderPath = System.IO.Path.Combine(rootDirectoryPath, outputDirectory);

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

            await Task.Delay(1);
            // Returns the TRWe folder path, not the path of the file written into it.
            return folderPath;
        }
        public async Task<string> MoveFile()
        {
            await Task.Delay(1);
            return string.Empty;
        }

        public async Task<bool> DeleteTempFiles()
        {
            await Task.Delay(1);
            return true;
        }
    }
}

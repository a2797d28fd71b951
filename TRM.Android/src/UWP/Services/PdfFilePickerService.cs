/*
 * Saves PDF bytes on Android in two ways. Export writes them straight into a TRWe folder in
 * internal storage. ExportWithOpenOutputStream opens the system create-document screen on
 * MainActivity.Instance, hands the bytes over through the DataToWrite preference, and waits on the
 * static FilePickerCompletion. Both build one LogDataModel per call and pass it to LogUtil: on
 * success inside the try, and on failure after the catch. Both return Success, or null once a
 * failure has been caught.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Common.DependencyServiceInterfaces;
using Java.IO;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using TRM.Droid.Constants;
using TRM.Droid.Util;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(TRM.UWP.Services.PdfFilePickerService))]
namespace TRM.UWP.Services
{
    public class PdfFilePickerService : IpdfFilePickerService
    {
        public static string LastPickedPath { get; set; }
        public static TaskCompletionSource<byte[]> FilePickerCompletion;

        /// <summary>
        /// Returns "Success" on success, or null after logging the failure.
        /// </summary>
        [Obsolete]
        public async Task<string> Export(string filePath, byte[] pdf, bool alert)
        {

            //Init Model
            LogDataModel logModel = new LogDataModel();
            logModel.LogTitle = "Save PDF File";
            logModel.LogDate = DateTime.Now;

            //Init Logs
            List<Logs> logs = new List<Logs>();

            try
            {
                //Set Variable
                string rootDirectoryPath = string.Empty;
                Context context = global::Android.App.Application.Context;
                // The .pdf extension is appended here, so for example filePath Report becomes
                // Report.pdf.
                string outputFile = filePath + ".pdf";

                //Set Path
                rootDirectoryPath = AndroidUtil.GetInternalStorageDirectoryPath(global::Android.App.Application.Context);
                string folderPath = System.IO.Path.Combine(rootDirectoryPath, "TRWe");

                //Perform Checks
                if (!System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }

                //Create File
                Java.IO.File file = AndroidUtil.GetNextFileName(folderPath, outputFile);
                file.CreateNewFile();
                file.Mkdir();

                //Write File
                using (var stream = System.IO.File.Open(file.ToString(), FileMode.Create))
                {
                    // FileMode.Create truncates the file created above, so the PDF bytes replace
                    // any earlier content. BinaryWriter.Write(byte[]) writes the raw bytes with no
                    // length prefix, so the UTF-8 encoding argument plays no part. Because
                    // leaveOpen is false, disposing the writer also closes the stream.
                    using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, false))
                    {
                        // A null pdf array throws here and ends in the catch, giving a null
                        // result.
                        writer.Write(pdf);
                        writer.Flush();
                        writer.Close();
                    }
                }

                //Popup toast
                if (alert)
                {
                    // alert controls only this toast; logging happens either way.
                    Toast.MakeText(context, "PDF Saved", ToastLength.Short).Show();
                }

                //Save up Logs
                logs.Add(new Logs { Key = "Status:", Value = "Successful", StatusId = 200 }); //Successful
                logs.Add(new Logs { Key = "File Saved:", Value = file.Name, StatusId = 500 });


                //Add logs
                logModel.Logs = logs;
                LogUtil.AddLog(logModel);

                // Returning here skips the logging after the catch, so that logging runs only for
                // failures.
                return "Success";
            }
            catch (Exception ex)
            {
                logs.Add(new Logs { Key = "Status:", Value = "Unsuccessful", StatusId = 401 }); // Error
                logs.Add(new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 });
                System.Console.WriteLine(ex.Message);
            }

            //Add logs
            logModel.Logs = logs;
            LogUtil.AddLog(logModel);

            await Task.Delay(1);
            return null;
        }

        public string GetLastPickedPath()
        {
            // Returns the static property as it stands, without reading the LastFileName
            // preference the way the project and trace services do.
            return LastPickedPath;
        }

        public async Task<string> ExportWithOpenOutputStream(string filePath, byte[] pdf)
        {
            //Init Model
            LogDataModel logModel = new LogDataModel();
            logModel.LogTitle = "Save PDF File";
            logModel.LogDate = DateTime.Now;

            //Init Logs
            List<Logs> logs = new List<Logs>();

            try
            {
                // ?? binds more loosely than +, so a non-null filePath is used unchanged, and only
                // a null one becomes TRM Report followed by a yyyy-MM-dd HH_mm_ss timestamp.
                string suggestedName = filePath ?? "TRM Report " + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");

                FilePickerCompletion = new TaskCompletionSource<byte[]>();

                var fileIntent = new Intent();

                fileIntent.SetType("application/pdf");
                fileIntent.PutExtra(Intent.ExtraTitle, suggestedName);
                fileIntent.PutExtra(Intent.ExtraAllowMultiple, false);
                fileIntent.SetAction(Intent.ActionCreateDocument);

                var settings = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    MissingMemberHandling = MissingMemberHandling.Ignore
                };

                // Json.NET writes a byte array as a quoted Base64 string, so for example bytes 1,
                // 2, 3 become "AQID", quotes included; that text is what gets stored under
                // DataToWrite.
                var datatosave = JsonConvert.SerializeObject(pdf, settings);

                Preferences.Set("DataToWrite", datatosave);
                // Unlike the other pickers, this intent is started directly, without a chooser,
                // under PdfRequestCode.
                TRM.Droid.MainActivity.Instance.StartActivityForResult(fileIntent, RequestCodeConstants.PdfRequestCode);
                byte[] bytes = await FilePickerCompletion.Task;
                FilePickerCompletion = null;
                // A cancelled save screen completes with null: nothing was written.
                if (bytes == null)
                    throw new OperationCanceledException();

                //Save up Logs
                logs.Add(new Logs { Key = "Status:", Value = "Successful", StatusId = 200 }); //Successful
                // The logged name adds .pdf to the suggested title, which may differ from the name
                // finally chosen in the picker.
                logs.Add(new Logs { Key = "File Saved:", Value = suggestedName + ".pdf", StatusId = 500 });


                //Add logs
                logModel.Logs = logs;
                LogUtil.AddLog(logModel);
                return "Success";

            }
            catch (Exception ex)
            {
                logs.Add(new Logs { Key = "Status:", Value = "Unsuccessful", StatusId = 401 }); // Error
                logs.Add(new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 });
                System.Console.WriteLine(ex.Message);
            }

            //Add logs
            logModel.Logs = logs;
            LogUtil.AddLog(logModel);

            return null;
        }
    }
}

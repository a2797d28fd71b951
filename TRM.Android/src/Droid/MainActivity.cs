/*
 * Android launch activity: it starts Essentials, the popup plugin and Xamarin.Forms, then loads
 * the shared App with any file opened through an ACTION_VIEW intent. When a picker activity
 * returns, it finishes the waiting task of the trace, project or PDF picker service, reading the
 * picked document for opens and writing the pending data for saves. Instance lets services start
 * activities from outside the activity, and back presses go through the popup plugin first.
 */
using System.IO;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Newtonsoft.Json;
using Prism;
using Prism.Ioc;
using TRM.Android.Services;
using TRM.Droid.Constants;
using TRM.Models;
using TRM.UWP.Services;
using Xamarin.Essentials;

namespace TRM.Droid
{
    [Activity(Label = "TRWe", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Points at the most recently created activity; services such as the network service start
        /// activities through it.
        /// </summary>
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Assigned before any initialisation so the reference already exists when the App is
            // loaded below.
            Instance = this;
            base.OnCreate(savedInstanceState);
            Platform.Init(this, savedInstanceState);
            // The plugins are initialised before Forms.Init and LoadApplication, so the shared App
            // can use them as soon as it is created.
            Rg.Plugins.Popup.Popup.Init(this);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // A .trw/.tdr handed to the app ("open with") is passed on to MainPage.
            ProjectFileInfo info = null;
            // Only an ACTION_VIEW with data counts; a normal launch leaves info null and App
            // receives null.
            if (Intent?.Action == Intent.ActionView && Intent.Data != null)
            {
                // The whole document is read through the content resolver and decoded as UTF-8;
                // Path is the URI's path, which for a content URI is not necessarily a file-system
                // path.
                info = new ProjectFileInfo { Path = Intent.Data.Path, Json = Encoding.UTF8.GetString(Read(Intent.Data)) };
            }
            LoadApplication(new App(new AndroidInitializer(), info));
        }

        /// <summary>
        /// Answers the pickers: a picked document's bytes complete the waiting service; a created document
        /// receives the "DataToWrite" preference. A cancel completes the service with null.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A non-OK result or a null intent gives a null uri, and every case below then
            // completes its task with null.
            var uri = resultCode == Result.Ok ? data?.Data : null;
            switch (requestCode)
            {
                case RequestCodeConstants.SelectTraceRequestCode:
                    // The path is stored even on cancel, where it becomes null.
                    TraceFilePickerService.LastPickedPath = uri?.Path;
                    // The ?. skips the call when no request is waiting, and TrySetResult does
                    // nothing if that task has already finished.
                    TraceFilePickerService.FilePickerCompletion?.TrySetResult(uri == null ? null : Read(uri));
                    break;
                case RequestCodeConstants.FilePickerSelectRequestCode:
                    ProjectFilePickerService.LastPickedPath = uri?.Path;
                    ProjectFilePickerService.FilePickerCompletion?.TrySetResult(uri == null ? null : Read(uri));
                    break;
                case RequestCodeConstants.SaveTraceRequestCode:
                // Both save codes store the path in TraceFilePickerService but each completes its
                // own service's task.
                case RequestCodeConstants.FilePickerSaveRequestCode:
                    // ProjectFilePickerService.Save reads the path from TraceFilePickerService.
                    TraceFilePickerService.LastPickedPath = uri?.Path;
                    var completion = requestCode == RequestCodeConstants.SaveTraceRequestCode ? TraceFilePickerService.FilePickerCompletion : ProjectFilePickerService.FilePickerCompletion;
                    // Preferences.Get falls back to an empty string, so a missing preference
                    // writes an empty document; the written bytes are also the result.
                    completion?.TrySetResult(uri == null ? null : Write(uri, Encoding.UTF8.GetBytes(Preferences.Get("DataToWrite", string.Empty))));
                    break;
                case RequestCodeConstants.PdfRequestCode:
                    // The PDF is kept in the preference as JSON (a base64 string).
                    PdfFilePickerService.LastPickedPath = uri?.Path;
                    PdfFilePickerService.FilePickerCompletion?.TrySetResult(uri == null ? null : Write(uri, JsonConvert.DeserializeObject<byte[]>(Preferences.Get("DataToWrite", "null"))));
                    break;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Essentials gets the result first so its own pending permission requests can
            // complete.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Back closes the top popup (unless it handles back itself); without a popup the Forms pages get it,
        /// where MainPage shows the exit confirmation.
        /// </summary>
        public override void OnBackPressed() => Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);

        /// <summary>
        /// Copies the entire document into memory, so the array's length equals the document's
        /// size.
        /// </summary>
        byte[] Read(global::Android.Net.Uri uri)
        {
            using (var input = ContentResolver.OpenInputStream(uri))
            using (var bytes = new MemoryStream())
            {
                input.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        /// <summary>
        /// Writes the array from its start and returns that same array, which the callers pass on
        /// as the result.
        /// </summary>
        byte[] Write(global::Android.Net.Uri uri, byte[] content)
        {
            using (var output = ContentResolver.OpenOutputStream(uri))
            {
                output.Write(content, 0, content.Length);
            }
            return content;
        }
    }

    /// <summary>
    /// RegisterTypes is left empty, so Android adds nothing to the container.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}

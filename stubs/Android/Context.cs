// Stand-in for Mono.Android (Android.Content / Android.App.Application / Android.OS): contexts, intents, bundles, data folders.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.Res;

namespace Android.Content
{
    /// <summary>Data folders live under Application.Context's root: {root}/data/data/{package} (internal) and {root}/storage/emulated/0 (external).</summary>
    public abstract class Context
    {
        /// <summary>
        /// Only these three service names are known here; any other name given to GetSystemService
        /// below returns null.
        /// </summary>
        public const string LocationService = "location";
        public const string WifiService = "wifi";
        public const string ConnectivityService = "connectivity";

        internal virtual Android.App.Application App => Android.App.Application.Context as Android.App.Application ?? Android.App.Application.Default;
        public virtual Context ApplicationContext => App;
        public virtual string PackageName => App.PackageName;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Resources.Theme Theme { get; } = new Resources.Theme();

        static Java.IO.File Dir(string path) { Directory.CreateDirectory(path); return new Java.IO.File(path); }
        public virtual Java.IO.File DataDir => Dir(Path.Combine(App.Root, "data", "data", PackageName));
        public virtual Java.IO.File FilesDir => Dir(Path.Combine(DataDir.Path, "files"));
        public virtual Java.IO.File CacheDir => Dir(Path.Combine(DataDir.Path, "cache"));
        public virtual Java.IO.File GetExternalFilesDir(string type)
            => Dir(Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, "files", type ?? ""));

        public virtual object GetSystemService(string name) => name switch
        {
            LocationService => Android.Locations.LocationManager.Instance,
            WifiService => Android.Net.Wifi.WifiManager.Instance,
            ConnectivityService => Android.Net.ConnectivityManager.Instance,
            _ => null,
        };

        /// <summary>Records the intent (Activity.StartedIntents); nothing is launched by itself.</summary>
        public virtual void StartActivity(Intent intent) => Activity.Record(intent);
    }

    public class ContextWrapper : Context { }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    /// <summary>Keeps what its readers read, the action and the data; the rest that callers set is not kept.</summary>
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// Both arguments are ignored, so the intent has no component and no action; on Android
        /// this constructor targets the given activity class.
        /// </summary>
        public Intent(Context packageContext, Type type) { }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }

        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// SetType, AddCategory, AddFlags and the PutExtra overloads return the same intent
        /// unchanged, so a reader of this intent finds no type, category, flag or extra, unlike
        /// Android's Intent.
        /// </summary>
        public Intent SetType(string type) => this;
        public Intent AddCategory(string category) => this;
        public Intent AddFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, bool value) => this;
        public Intent PutExtra(string name, string value) => this;
        public Intent PutExtra(string name, byte[] value) => this;

        /// <summary>The system chooser wrapping the target.</summary>
        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser);
    }

    /// <summary>Opens file: URIs (and plain paths) on this machine's disk.</summary>
    public class ContentResolver
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        /// <summary>
        /// A file: URI or a text with no scheme maps to a local path; any other scheme, content:
        /// included, throws FileNotFoundException, where Android would ask the URI's content
        /// provider.
        /// </summary>
        static string PathOf(Android.Net.Uri uri)
            => uri.Scheme == "file" || uri.Scheme == null ? uri.Path : throw new FileNotFoundException("No content provider: " + uri);
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(PathOf(uri));
        public Stream OpenOutputStream(Android.Net.Uri uri) => new FileStream(PathOf(uri), FileMode.Create, FileAccess.Write);
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public class Theme
        {
            /// <summary>
            /// The requested attributes are ignored and an empty TypedArray comes back, unlike
            /// Android, which fills it from the theme.
            /// </summary>
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray();
        }
    }

    public class TypedArray
    {
        internal TypedArray() { }
        public void Recycle() { }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
    /// <summary>
    /// No members here, unlike Android's Permission with Granted and Denied, so
    /// OnRequestPermissionsResult receives no usable values.
    /// </summary>
    public enum Permission { }
}

namespace Android.Net
{
    /// <summary>A URI; file: URIs (Uri.FromFile) point at this machine's disk.</summary>
    public class Uri
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(System.IO.Path.GetFullPath(file.Path)).AbsoluteUri);
        public string Scheme { get { int i = _text.IndexOf(':'); return i > 0 && !_text.StartsWith("/") ? _text.Substring(0, i) : null; } }
        public string Path => Scheme == null ? _text : System.Uri.UnescapeDataString(new System.Uri(_text).AbsolutePath);
    }
}

namespace Android.App
{
    using Android.Content;

    /// <summary>The application context. A host sets Application.Context = new Application(root, package) before starting;
    /// otherwise the root is $ANDROID_DATA_ROOT or {temp}/android-device.</summary>
    public class Application : ContextWrapper
    {
        static Context _context;
        internal static readonly Application Default = new Application(
            System.Environment.GetEnvironmentVariable("ANDROID_DATA_ROOT") ?? Path.Combine(Path.GetTempPath(), "android-device"), null);

        public Application(string root, string packageName = null)
        {
            Root = Path.GetFullPath(root);
            _packageName = packageName;
        }

        public static Context Context { get => _context ?? Default; set => _context = value; }

        /// <summary>Folder standing for the device's file system.</summary>
        public string Root { get; }
        readonly string _packageName;
        internal override Application App => this;
        public override string PackageName => _packageName ?? (LauncherAssembly()?.GetName().Name ?? "app").ToLowerInvariant();

        /// <summary>The label of the MainLauncher activity (what the launcher shows).</summary>
        public virtual string Label => _label ??=
            LauncherAssembly()?.GetTypes().Select(t => t.GetCustomAttribute<ActivityAttribute>()).FirstOrDefault(a => a?.MainLauncher == true)?.Label;

        /// <summary>versionName/versionCode: the launcher assembly's informational version and version.</summary>
        public virtual string VersionName => LauncherAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
                                            ?? LauncherAssembly()?.GetName().Version?.ToString(3) ?? "1.0";
        public virtual string VersionCode => (LauncherAssembly()?.GetName().Version?.Revision ?? 0) is int r && r > 0 ? r.ToString() : "1";

        string _label;
        static Assembly _launcher;
        static Assembly LauncherAssembly() => _launcher ??=
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).FirstOrDefault(a =>
            {
                try { return a.GetTypes().Any(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true); }
                catch (ReflectionTypeLoadException) { return false; }
            });
    }
}

namespace Android.OS
{
    /// <summary>Saved instance state: nothing is saved or restored on this host.</summary>
    public class Bundle { }

    public enum BuildVersionCodes { Q = 29, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Settable, and Tiramisu (33) unless a host changes it; on a device this value is
            /// read-only and reports the running OS.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>Shared storage, under the application's root folder.</summary>
    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDownloads = "Download";
        public static Java.IO.File ExternalStorageDirectory
            => new Java.IO.File(Path.Combine(((Android.App.Application)Android.App.Application.Context.ApplicationContext).Root, "storage", "emulated", "0"));
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }

    /// <summary>KillProcess does not end this process: it raises Killed (a host then exits).</summary>
    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        public static event Action<int> Killed;
        public static void KillProcess(int pid) => Killed?.Invoke(pid);
    }
}

// Stand-in for Mono.Android (Android.Content / Android.App.Application / Android.OS): contexts, intents, bundles, data folders.
using System;
using System.Collections.Generic;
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
        public virtual void StartActivity(Intent intent) => Activity.Record(this, intent, null);
    }

    public class ContextWrapper : Context { }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x04000000, ClearTask = 0x00008000, NoHistory = 0x40000000, GrantReadUriPermission = 1, GrantWriteUriPermission = 2 }

    public class ComponentName
    {
        public ComponentName(Context context, Type type) { PackageName = context?.PackageName; Type = type; }
        public string PackageName { get; }
        public string ClassName => Type.FullName;
        /// <summary>Stand-in: the activity class the explicit intent names.</summary>
        public Type Type { get; }
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }

        public string Action { get; set; }
        public string Type { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public ICollection<string> Categories { get; } = new List<string>();
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }

        public Intent PutExtra(string name, bool value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, long value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, string value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, byte[] value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Intent value) { Extras.Put(name, value); return this; }

        public bool HasExtra(string name) => Extras.ContainsKey(name);
        public string GetStringExtra(string name) => Extras.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.Get(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => Extras.Get(name, defaultValue);
        public byte[] GetByteArrayExtra(string name) => Extras.Get<byte[]>(name, null);
        public Intent GetParcelableExtra(string name) => Extras.Get<Intent>(name, null);

        /// <summary>The system chooser wrapping the target; a host answering it looks at GetParcelableExtra(ExtraIntent).</summary>
        public static Intent CreateChooser(Intent target, string title)
            => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public override string ToString() => $"Intent {{ act={Action} typ={Type} dat={Data} cmp={Component?.ClassName} }}";
    }

    /// <summary>Opens file: URIs (and plain paths) on this machine's disk.</summary>
    public class ContentResolver
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        static string PathOf(Android.Net.Uri uri)
            => uri.Scheme == "file" || uri.Scheme == null ? uri.Path : throw new FileNotFoundException("No content provider: " + uri);
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(PathOf(uri));
        public Stream OpenOutputStream(Android.Net.Uri uri) => OpenOutputStream(uri, "w");
        public Stream OpenOutputStream(Android.Net.Uri uri, string mode)
            => new FileStream(PathOf(uri), mode.Contains('a') ? FileMode.Append : FileMode.Create, FileAccess.Write);
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public class Theme
        {
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(attrs);
        }
    }

    public class TypedArray
    {
        internal TypedArray(int[] attrs) { Length = attrs.Length; }
        public int Length { get; }
        public void Recycle() { }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, SmallestScreenSize = 0x800, ScreenLayout = 0x100, UiMode = 0x200, Keyboard = 0x10, KeyboardHidden = 0x20, Locale = 0x4 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, FullSensor = 10 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum Permission { Granted = 0, Denied = -1 }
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
        public string LastPathSegment => System.IO.Path.GetFileName(Path.TrimEnd('/'));
        public override string ToString() => _text;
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

        /// <summary>The label of [Application] or of the MainLauncher activity (what the launcher shows).</summary>
        public virtual string Label => _label ??=
            Loaded<ApplicationAttribute>().Select(a => a.Label).FirstOrDefault(l => l != null)
            ?? Loaded<ActivityAttribute>().Where(a => a.MainLauncher).Select(a => a.Label).FirstOrDefault(l => l != null);

        /// <summary>versionName/versionCode: the launcher assembly's informational version and version.</summary>
        public virtual string VersionName => LauncherAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
                                            ?? LauncherAssembly()?.GetName().Version?.ToString(3) ?? "1.0";
        public virtual string VersionCode => (LauncherAssembly()?.GetName().Version?.Revision ?? 0) is int r && r > 0 ? r.ToString() : "1";

        static IEnumerable<T> Loaded<T>() where T : Attribute =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
            {
                try { return a.GetTypes().SelectMany(t => t.GetCustomAttributes<T>(false)).Concat(a.GetCustomAttributes<T>()); }
                catch (ReflectionTypeLoadException) { return Enumerable.Empty<T>(); }
            });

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
    using Android.Content;

    public class Bundle
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public void Put(string key, object value) => _values[key] = value;
        public void PutString(string key, string value) => _values[key] = value;
        public void PutInt(string key, int value) => _values[key] = value;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public string GetString(string key) => Get<string>(key, null);
        public int GetInt(string key) => Get(key, 0);
        public bool GetBoolean(string key) => Get(key, false);
        public T Get<T>(string key, T defaultValue) => _values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
        public ICollection<string> KeySet() => _values.Keys;
    }

    public enum BuildVersionCodes { Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33 }

    public static class Build
    {
        public static string Manufacturer { get; set; } = "Google";
        public static string Brand { get; set; } = "google";
        public static string Model { get; set; } = "Pixel 6";
        public static string Device { get; set; } = "oriole";
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
            public static string Release { get; set; } = "13";
        }
    }

    /// <summary>Shared storage, under the application's root folder.</summary>
    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";
        public static Java.IO.File ExternalStorageDirectory
            => new Java.IO.File(Path.Combine(((Android.App.Application)Android.App.Application.Context.ApplicationContext).Root, "storage", "emulated", "0"));
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }

    /// <summary>KillProcess does not end this process: it records the kill and raises Killed (a host then exits).</summary>
    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        public static int? KilledPid { get; private set; }
        public static event Action<int> Killed;
        public static void KillProcess(int pid) { KilledPid = pid; Killed?.Invoke(pid); }
    }
}

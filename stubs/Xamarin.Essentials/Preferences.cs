// Stand-in for Xamarin.Essentials (Preferences, FileSystem, AppInfo, VersionTracking): the Android build's behaviour, on the Android stand-in's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    /// <summary>Kept in {data dir}/shared_prefs/{name}.json, so values last between starts. As on Android, reading a key
    /// with another type than it was stored with throws InvalidCastException; doubles are stored as invariant strings.</summary>
    public static class Preferences
    {
        static readonly object _lock = new object();

        static string FilePath(string sharedName)
            => Path.Combine(Android.App.Application.Context.DataDir.Path, "shared_prefs", (sharedName ?? Android.App.Application.Context.PackageName + ".xamarinessentials") + ".json");

        static JsonObject Load(string sharedName)
        {
            var path = FilePath(sharedName);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject() : new JsonObject();
        }

        static void Save(string sharedName, JsonObject values)
        {
            var path = FilePath(sharedName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path + ".tmp", values.ToJsonString());
            File.Move(path + ".tmp", path, true);
        }

        static void Update(string sharedName, Action<JsonObject> change)
        {
            lock (_lock) { var values = Load(sharedName); change(values); Save(sharedName, values); }
        }

        static T Read<T>(string key, T defaultValue, string sharedName, Func<JsonValue, T> convert)
        {
            lock (_lock)
            {
                var node = Load(sharedName)[key];
                if (node == null) return defaultValue;
                try { return convert(node.AsValue()); }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException) { throw new InvalidCastException($"Preference '{key}' is not a {typeof(T).Name}.", e); }
            }
        }

        public static bool ContainsKey(string key) => ContainsKey(key, null);
        public static bool ContainsKey(string key, string sharedName) { lock (_lock) return Load(sharedName).ContainsKey(key); }
        public static void Remove(string key) => Remove(key, null);
        public static void Remove(string key, string sharedName) => Update(sharedName, v => v.Remove(key));
        public static void Clear() => Clear(null);
        public static void Clear(string sharedName) => Update(sharedName, v => v.Clear());

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, null);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, null);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, null);
        public static long Get(string key, long defaultValue) => Get(key, defaultValue, null);
        public static double Get(string key, double defaultValue) => Get(key, defaultValue, null);

        public static string Get(string key, string defaultValue, string sharedName) => Read(key, defaultValue, sharedName, v => v.GetValue<string>());
        public static bool Get(string key, bool defaultValue, string sharedName) => Read(key, defaultValue, sharedName, v => v.GetValue<bool>());
        public static int Get(string key, int defaultValue, string sharedName) => Read(key, defaultValue, sharedName, v => v.GetValue<int>());
        public static long Get(string key, long defaultValue, string sharedName) => Read(key, defaultValue, sharedName, v => v.GetValue<long>());
        public static double Get(string key, double defaultValue, string sharedName)
            => Read(key, defaultValue, sharedName, v => double.Parse(v.GetValue<string>(), CultureInfo.InvariantCulture));

        public static void Set(string key, string value) => Set(key, value, null);
        public static void Set(string key, bool value) => Set(key, value, null);
        public static void Set(string key, int value) => Set(key, value, null);
        public static void Set(string key, long value) => Set(key, value, null);
        public static void Set(string key, double value) => Set(key, value, null);

        /// <summary>A null string removes the key, as on Android.</summary>
        public static void Set(string key, string value, string sharedName) => Update(sharedName, v => { if (value == null) v.Remove(key); else v[key] = value; });
        public static void Set(string key, bool value, string sharedName) => Update(sharedName, v => v[key] = value);
        public static void Set(string key, int value, string sharedName) => Update(sharedName, v => v[key] = value);
        public static void Set(string key, long value, string sharedName) => Update(sharedName, v => v[key] = value);
        public static void Set(string key, double value, string sharedName) => Update(sharedName, v => v[key] = value.ToString(CultureInfo.InvariantCulture));
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Android.App.Application.Context.FilesDir.AbsolutePath;
        public static string CacheDirectory => Android.App.Application.Context.CacheDir.AbsolutePath;
    }

    public static class AppInfo
    {
        static Android.App.Application App => (Android.App.Application)Android.App.Application.Context.ApplicationContext;
        public static string Name => App.Label;
        public static string PackageName => App.PackageName;
        public static string VersionString => App.VersionName;
        public static string BuildString => App.VersionCode;
        public static Version Version => Version.TryParse(VersionString, out var v) ? v : new Version(0, 0);
    }

    /// <summary>Version history kept in Preferences ("{package}.xamarinessentials.versiontracking"), recorded on first use.</summary>
    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions", BuildsKey = "VersionTracking.Builds";
        static string SharedName => Android.App.Application.Context.PackageName + ".xamarinessentials.versiontracking";
        static readonly Lazy<(bool firstEver, bool firstForVersion, bool firstForBuild)> _tracked = new Lazy<(bool, bool, bool)>(Record);

        static List<string> History(string key) => Preferences.Get(key, "", SharedName).Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();

        static (bool, bool, bool) Record()
        {
            var versions = History(VersionsKey);
            var builds = History(BuildsKey);
            var result = (versions.Count == 0 && builds.Count == 0, !versions.Contains(CurrentVersion), !builds.Contains(CurrentBuild));
            if (result.Item2) { versions.Add(CurrentVersion); Preferences.Set(VersionsKey, string.Join("|", versions), SharedName); }
            if (result.Item3) { builds.Add(CurrentBuild); Preferences.Set(BuildsKey, string.Join("|", builds), SharedName); }
            return result;
        }

        public static void Track() { _ = _tracked.Value; }
        public static bool IsFirstLaunchEver => _tracked.Value.firstEver;
        public static bool IsFirstLaunchForCurrentVersion => _tracked.Value.firstForVersion;
        public static bool IsFirstLaunchForCurrentBuild => _tracked.Value.firstForBuild;
        public static string CurrentVersion => AppInfo.VersionString;
        public static string CurrentBuild => AppInfo.BuildString;
        public static IEnumerable<string> VersionHistory { get { Track(); return History(VersionsKey); } }
        public static IEnumerable<string> BuildHistory { get { Track(); return History(BuildsKey); } }
    }
}

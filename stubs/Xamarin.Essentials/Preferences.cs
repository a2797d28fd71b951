// Stand-in for Xamarin.Essentials (Preferences, FileSystem, AppInfo, VersionTracking): the Android build's behaviour, on the Android stand-in's data folder.
using System;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;

namespace Xamarin.Essentials
{
    /// <summary>Kept in {data dir}/shared_prefs/{package}.xamarinessentials.json, so values last between starts. As on Android, reading
    /// a key with another type than it was stored with throws InvalidCastException; doubles are stored as invariant strings.</summary>
    public static class Preferences
    {
        static readonly object _lock = new object();

        static string FilePath
            => Path.Combine(Android.App.Application.Context.DataDir.Path, "shared_prefs", Android.App.Application.Context.PackageName + ".xamarinessentials.json");

        static JsonObject Load()
        {
            var path = FilePath;
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) as JsonObject ?? new JsonObject() : new JsonObject();
        }

        static void Save(JsonObject values)
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path + ".tmp", values.ToJsonString());
            File.Move(path + ".tmp", path, true);
        }

        static void Update(Action<JsonObject> change)
        {
            lock (_lock) { var values = Load(); change(values); Save(values); }
        }

        static T Read<T>(string key, T defaultValue, Func<JsonValue, T> convert)
        {
            lock (_lock)
            {
                var node = Load()[key];
                if (node == null) return defaultValue;
                try { return convert(node.AsValue()); }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException) { throw new InvalidCastException($"Preference '{key}' is not a {typeof(T).Name}.", e); }
            }
        }

        public static bool ContainsKey(string key) { lock (_lock) return Load().ContainsKey(key); }
        public static void Remove(string key) => Update(v => v.Remove(key));

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, v => v.GetValue<string>());
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, v => v.GetValue<bool>());
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, v => v.GetValue<int>());

        /// <summary>A null string removes the key, as on Android.</summary>
        public static void Set(string key, string value) => Update(v => { if (value == null) v.Remove(key); else v[key] = value; });
        public static void Set(string key, bool value) => Update(v => v[key] = value);
        public static void Set(string key, int value) => Update(v => v[key] = value);
        public static void Set(string key, double value) => Update(v => v[key] = value.ToString(CultureInfo.InvariantCulture));
    }

    public static class FileSystem
    {
        public static string CacheDirectory => Android.App.Application.Context.CacheDir.AbsolutePath;
    }

    public static class AppInfo
    {
        static Android.App.Application App => (Android.App.Application)Android.App.Application.Context.ApplicationContext;
        public static string Name => App.Label;
        public static string VersionString => App.VersionName;
        public static string BuildString => App.VersionCode;
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;
        public static string CurrentBuild => AppInfo.BuildString;
    }
}

// Stand-in for Mono.Android (Android.App.Activity, attributes, Android.Runtime): activity lifecycle driven by a host or test.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result { Ok = -1 }

    /// <summary>An intent some context started; nothing is launched by itself.</summary>
    public class StartedIntent
    {
        internal StartedIntent(Intent intent) { Intent = intent; }
        public Intent Intent { get; }
    }

    public class Activity : ContextWrapper
    {
        static readonly List<StartedIntent> _started = new List<StartedIntent>();

        /// <summary>Every StartActivity / StartActivityForResult so far (a copy).</summary>
        public static IReadOnlyList<StartedIntent> StartedIntents { get { lock (_started) return _started.ToList(); } }

        internal static void Record(Intent intent) { lock (_started) _started.Add(new StartedIntent(intent)); }

        public Activity() { Window = new Window(this); }

        public Intent Intent { get; set; }
        public Window Window { get; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        /// <summary>The system's side of the lifecycle, for hosts and tests: creates the activity and runs OnCreate, OnStart,
        /// OnResume on the calling thread.</summary>
        public static Activity Launch(Type activityType, Intent intent = null)
        {
            var a = (Activity)System.Activator.CreateInstance(activityType);
            a.Intent = intent ?? new Intent(Application.Context, activityType);
            a.OnCreate(null);
            a.OnStart();
            a.OnResume();
            return a;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode) => Record(intent);

        /// <summary>Nothing on this host reacts to a finished activity: the host ends with its main loop.</summary>
        public virtual void Finish() { }
        public virtual void FinishAffinity() { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { }
        public bool DoNotGenerateAcw { get; set; }
    }

    /// <summary>Resource ids need no fixing up off-device.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

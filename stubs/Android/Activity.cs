// Stand-in for Mono.Android (Android.App.Activity, attributes, Android.Runtime): activity lifecycle driven by a host or test.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    /// <summary>An intent some context started: the host (the person at the phone) answers it with Answer(...).</summary>
    public class StartedIntent
    {
        internal StartedIntent(Context from, Intent intent, int? requestCode) { From = from; Intent = intent; RequestCode = requestCode; }
        public Context From { get; }
        public Intent Intent { get; }
        public int? RequestCode { get; }
        /// <summary>Delivers the result to the starting activity's OnActivityResult, on the main thread.</summary>
        public void Answer(Result resultCode, Intent data) => ((Activity)From).DispatchActivityResult(RequestCode ?? -1, resultCode, data);
    }

    public class Activity : ContextWrapper
    {
        static readonly List<StartedIntent> _started = new List<StartedIntent>();
        static readonly List<Activity> _live = new List<Activity>();

        /// <summary>Every StartActivity / StartActivityForResult so far (a copy).</summary>
        public static IReadOnlyList<StartedIntent> StartedIntents { get { lock (_started) return _started.ToList(); } }
        public static event Action<StartedIntent> IntentStarted;
        /// <summary>Raised when an activity finishes (Finish, FinishAffinity).</summary>
        public static event Action<Activity> ActivityFinished;

        internal static void Record(Context from, Intent intent, int? requestCode)
        {
            var s = new StartedIntent(from, intent, requestCode);
            lock (_started) _started.Add(s);
            IntentStarted?.Invoke(s);
        }

        public Activity() { lock (_live) _live.Add(this); Window = new Window(this); }

        public Intent Intent { get; set; }
        public Window Window { get; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        // The system's side of the lifecycle, for hosts and tests.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy() { OnDestroy(); IsDestroyed = true; lock (_live) _live.Remove(this); }

        /// <summary>Calls OnActivityResult on the main thread (directly when already there or no loop runs).</summary>
        public void DispatchActivityResult(int requestCode, Result resultCode, Intent data)
        {
            var looper = Looper.MainLooper;
            if (looper.Thread == null || looper.IsCurrentThread) OnActivityResult(requestCode, resultCode, data);
            else looper.Post(() => OnActivityResult(requestCode, resultCode, data));
        }

        /// <summary>Creates the activity and runs OnCreate, OnStart, OnResume on the calling thread.</summary>
        public static Activity Launch(Type activityType, Intent intent = null, Bundle savedInstanceState = null)
        {
            var a = (Activity)System.Activator.CreateInstance(activityType);
            a.Intent = intent ?? new Intent(Application.Context, activityType);
            a.PerformCreate(savedInstanceState);
            a.PerformStart();
            a.PerformResume();
            return a;
        }

        public override void StartActivity(Intent intent) => Record(this, intent, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Record(this, intent, requestCode);

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            ActivityFinished?.Invoke(this);
        }

        public virtual void FinishAffinity()
        {
            Activity[] all;
            lock (_live) all = _live.ToArray();
            foreach (var a in all) a.Finish();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataMimeType { get; set; }
        public string DataScheme { get; set; }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
        public bool Conditional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    /// <summary>Resource ids need no fixing up off-device.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

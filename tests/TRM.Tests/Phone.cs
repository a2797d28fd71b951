using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Fenberio.TraceViewer.PopupPages;
using Rg.Plugins.Popup.Services;
using TRM.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace TRM.Tests
{
    /// <summary>
    /// Starts the app as Android does (MainActivity on the device stand-in, a fresh data folder each time) and runs
    /// code on its main thread.
    /// </summary>
    public static class Phone
    {
        public static readonly List<Exception> Crashes = new List<Exception>();
        public static MainActivity Activity { get; private set; }

        static Phone()
        {
            Looper.EnsureMainThread();
            Looper.MainLooper.UnhandledException += e => { lock (Crashes) Crashes.Add(e); };
        }

        static void Fresh(Type type, string field, object value = null) =>
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);

        public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

        /// <summary>
        /// Launches MainActivity on a fresh device and waits for the main page. The device answers at 127.0.0.1;
        /// onboarding and the walkthrough are off unless <paramref name="before"/> (run on the main thread before
        /// the launch) turns them on.
        /// </summary>
        public static MainActivity Start(Action before = null, Intent intent = null, string root = null)
        {
            if (Xamarin.Forms.Application.Current != null)
            {
                // A new launch is a new process on the phone: the app's static state starts afresh.
                Run(() =>
                {
                    var traces = typeof(Fenberio.TraceViewer.Models.TraceManager);
                    foreach (var field in new[] { "_Current", "_Units", "_XLabelCount", "<Vp>k__BackingField", "<DisplayVp>k__BackingField" })
                    {
                        Fresh(traces, field);
                    }
                    Fenberio.TraceViewer.Models.TraceManager.VpUnit = Common.Constants.VPUnits.Decimal;
                    Fresh(typeof(Models.ProjectManager), "_Current");
                    Fresh(typeof(Fenberio.TraceViewer.Utilities.LogUtil), "logModels");
                    Fresh(typeof(ViewModels.CalloutViewModel), "_AllCallouts", new List<ViewModels.CalloutViewModel>());
                });
            }
            lock (Crashes) Crashes.Clear();
            lock (Xamarin.CommunityToolkit.Extensions.VisualElementExtension.Shown) Xamarin.CommunityToolkit.Extensions.VisualElementExtension.Shown.Clear();
            Application.Context = new Application(root ?? Directory.CreateTempSubdirectory("trm-phone-").FullName);
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Application.Context.FilesDir.Path, ".config")).FullName);
            Run(() =>
            {
                foreach (var popup in PopupNavigation.Instance.PopupStack.ToList())
                {
                    PopupNavigation.Instance.RemovePageAsync(popup, false);
                }
                Preferences.Set("DeviceAddress", "127.0.0.1");
                Preferences.Set("ShowOnboarding", false);
                Preferences.Set("ToggleWalkthrough", false);
                before?.Invoke();
            });
            Activity = Run(() => (MainActivity)global::Android.App.Activity.Launch(typeof(MainActivity), intent));
            WaitFor(() => MainPage != null);
            return Activity;
        }

        public static FlyoutPage Shell => Xamarin.Forms.Application.Current?.MainPage as FlyoutPage;

        public static Pages.MainPage MainPage => (Shell?.Detail as NavigationPage)?.RootPage as Pages.MainPage;

        public static ViewModels.MainPageViewModel Main => (ViewModels.MainPageViewModel)MainPage.BindingContext;

        public static IReadOnlyList<Page> Popups => PopupNavigation.Instance.PopupStack;

        /// <summary>Runs on the main thread and waits for the result.</summary>
        public static T Run<T>(Func<T> func) => Run(() => Task.FromResult(func()));

        public static void Run(Action action) => Run(() => { action(); return 0; });

        public static void Run(Func<Task> func) => Run(async () => { await func(); return 0; });

        public static T Run<T>(Func<Task<T>> func)
        {
            var done = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(async () =>
            {
                try { done.SetResult(await func()); }
                catch (Exception e) { done.SetException(e); }
            });
            if (!done.Task.Wait(TimeSpan.FromSeconds(60)))
            {
                throw new TimeoutException("The main thread did not answer.");
            }
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Waits until the condition, checked on the main thread, holds.</summary>
        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var clock = Stopwatch.StartNew();
            while (!Run(condition))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    throw new TimeoutException("Waited in vain" + (Crashes.Count > 0 ? ": " + Crashes.Last() : "."));
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits for a popup of the given type on top of the popup stack.</summary>
        public static T Popup<T>(int seconds = 20) where T : Page
        {
            WaitFor(() => Popups.LastOrDefault() is T, seconds);
            return Run(() => (T)Popups.Last());
        }

        /// <summary>The device's SFTP password, which .ci/sftp-device gave the local server.</summary>
        public static string SftpPassword => System.Environment.GetEnvironmentVariable("TRM_SFTP_PASSWORD")
            ?? throw new InvalidOperationException("TRM_SFTP_PASSWORD is not set: start the device with .ci/sftp-device (see README).");

        // ---- the person's side ----

        /// <summary>The first element of the type (with this automation id, when given) under the root.</summary>
        public static T Find<T>(Element root, string automationId = null) where T : Element =>
            root.Descendants().OfType<T>().First(e => automationId == null || e.AutomationId == automationId);

        public static void Tap(Button button) => Run(() => button.SendClicked());

        /// <summary>A single tap on the view's tap gestures.</summary>
        public static void Tap(View view) => Run(() =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired == 1).ToList().ForEach(t => t.SendTapped(view)));

        /// <summary>Taps "+" on the main page, then the menu entry with this automation id.</summary>
        public static void Menu(string entry)
        {
            Tap(Run(() => Find<Frame>(MainPage, "AddTab")));
            var menu = Popup<TRM.PopupPages.CustomMenuPage>();
            Run(() => ((ViewModels.CustomMenuPageViewModel)menu.BindingContext).MenuData.First(m => m.AutomationId == entry).ClickEvent.Execute(null));
        }

        /// <summary>Taps the flyout menu entry with this id.</summary>
        public static void FlyoutMenu(int id)
        {
            var shell = Run(() => (ViewModels.ShellPageMobileViewModel)Shell.BindingContext);
            Run(() => shell.NavigateCommand.Execute(shell.FlyoutItems.Single(i => i.Id == id)));
        }

        /// <summary>Picks the file at the trace list's own add button (the system picker) and waits for its trace.</summary>
        public static void AddThroughTraceList(string file)
        {
            var count = Run(() => Fenberio.TraceViewer.Models.TraceManager.Current.Traces.Count);
            FilePicker.Enqueue(Data(file));
            Tap(Run(() => Find<Button>(MainPage, "AddTraceUwpBtn")));
            WaitFor(() => Fenberio.TraceViewer.Models.TraceManager.Current.Traces.Count == count + 1);
        }

        /// <summary>Types the name, if any, into the alert on top and taps its confirm button.</summary>
        public static CustomAlertPageMobile Confirm(string name = null)
        {
            var alert = Popup<CustomAlertPageMobile>();
            if (name != null) Run(() => alert.FindByName<Entry>("TextCustomEntry").Text = name);
            Tap(Run(() => alert.FindByName<Label>("ConfirmBtn")));
            return alert;
        }
    }
}

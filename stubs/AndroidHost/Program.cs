// Stand-in for the Android host (the phone's system side): makes the application context and its data folder, launches
// the activity marked MainLauncher, runs the main-thread loop until the shown page settles, prints it and exits.
// The data folder (kept between runs) is $ANDROID_DATA_ROOT, else {temp}/trm-android-device.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Handler = Android.OS.Handler;
using Looper = Android.OS.Looper;
using Rg.Plugins.Popup.Services;
using Page = Xamarin.Forms.Page;

var launcher = Assembly.Load("TRM.Android").GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
var root = Environment.GetEnvironmentVariable("ANDROID_DATA_ROOT") ?? Path.Combine(Path.GetTempPath(), "trm-android-device");
Application.Context = new Application(root);
// ApplicationData (the app's database) lies in the app's files folder, as on the phone.
Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Application.Context.FilesDir.Path, ".config")).FullName);
// Runs here point the app's device address at this machine.
if (!Xamarin.Essentials.Preferences.ContainsKey("DeviceAddress")) Xamarin.Essentials.Preferences.Set("DeviceAddress", "127.0.0.1");
Looper.PrepareMainLooper();
Looper.MainLooper.UnhandledException += e => Console.Error.WriteLine("Unhandled on the main thread: " + e);
Looper.MainLooper.Post(() => Activity.Launch(launcher));

string Name(Page p) => p switch
{
    null => "",
    Xamarin.Forms.FlyoutPage f => f.GetType().Name + " > " + Name(f.Detail),
    Xamarin.Forms.NavigationPage n => Name(n.CurrentPage),
    _ => p.GetType().Name,
};
string Shown() => Name(Xamarin.Forms.Application.Current?.MainPage)
    + string.Concat(PopupNavigation.Instance.PopupStack.Select(p => " + popup " + p.GetType().Name));

// The page counts as settled when it is unchanged for 2 s (checked every 250 ms, 60 s at most).
var handler = new Handler(Looper.MainLooper);
string last = null;
int same = 0, checks = 0;
void Check()
{
    var now = Shown();
    same = now != "" && now == last ? same + 1 : 0;
    last = now;
    if (same >= 8 || ++checks >= 240) Looper.MainLooper.Quit();
    else handler.PostDelayed(Check, 250);
}
handler.PostDelayed(Check, 250);
Looper.Loop();
Console.WriteLine("Shown: " + last);

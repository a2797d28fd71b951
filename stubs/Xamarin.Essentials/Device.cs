// Stand-in for Xamarin.Essentials (Platform, MainThread, DeviceInfo, DeviceDisplay, Connectivity, Permissions): the Android build's behaviour on the Android stand-in.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }
        public static Android.Content.Context AppContext => Android.App.Application.Context;
        public static void Init(Activity activity, Bundle bundle) { CurrentActivity = activity; }
        public static void Init(Android.App.Application application) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public static class ColorExtensions
    {
        public static Android.Graphics.Color ToPlatformColor(this System.Drawing.Color color) => new Android.Graphics.Color(color.R, color.G, color.B, color.A);
    }

    /// <summary>The main thread is the Android stand-in's main looper (the one Xamarin.Forms' Device posts to).</summary>
    public static class MainThread
    {
        public static bool IsMainThread => Looper.MainLooper.IsCurrentThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) { action(); return; }
            Looper.EnsureMainThread();
            Looper.MainLooper.Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return Task.CompletedTask; });

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            BeginInvokeOnMainThread(async () =>
            {
                try { await funcTask(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform macOS { get; } = new DevicePlatform("macOS");
        public static DevicePlatform tvOS { get; } = new DevicePlatform("tvOS");
        public static DevicePlatform watchOS { get; } = new DevicePlatform("watchOS");
        public static DevicePlatform Tizen { get; } = new DevicePlatform("Tizen");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");
        public static DevicePlatform Create(string devicePlatform) => new DevicePlatform(devicePlatform);
        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string _name;
        DeviceIdiom(string name) { _name = name; }
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Desktop { get; } = new DeviceIdiom("Desktop");
        public static DeviceIdiom TV { get; } = new DeviceIdiom("TV");
        public static DeviceIdiom Watch { get; } = new DeviceIdiom("Watch");
        public static DeviceIdiom Unknown { get; } = new DeviceIdiom("Unknown");
        public static DeviceIdiom Create(string deviceIdiom) => new DeviceIdiom(deviceIdiom);
        public bool Equals(DeviceIdiom other) => string.Equals(_name, other._name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DeviceIdiom i && Equals(i);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "";
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        /// <summary>Tablet when the display's smallest width is at least 600 dp, as Android's resource qualifiers decide.</summary>
        public static DeviceIdiom Idiom
        {
            get
            {
                var m = Android.Util.DisplayMetrics.Current;
                return Math.Min(m.WidthPixels, m.HeightPixels) / m.Density >= 600 ? DeviceIdiom.Tablet : DeviceIdiom.Phone;
            }
        }
        public static string Model => Build.Model;
        public static string Manufacturer => Build.Manufacturer;
        public static string VersionString => Build.VERSION.Release;
    }

    public enum DisplayOrientation { Unknown, Portrait, Landscape }
    public enum DisplayRotation { Unknown, Rotation0, Rotation90, Rotation180, Rotation270 }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation, float rate)
        { Width = width; Height = height; Density = density; Orientation = orientation; Rotation = rotation; RefreshRate = rate; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
        public DisplayOrientation Orientation { get; }
        public DisplayRotation Rotation { get; }
        public float RefreshRate { get; }
        public override string ToString() => $"Height: {Height}, Width: {Width}, Density: {Density}, Orientation: {Orientation}, Rotation: {Rotation}, RefreshRate: {RefreshRate}";
    }

    public static class DeviceDisplay
    {
        /// <summary>In pixels, from the Android stand-in's DisplayMetrics.</summary>
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var m = Android.Util.DisplayMetrics.Current;
                var portrait = m.HeightPixels >= m.WidthPixels;
                return new DisplayInfo(m.WidthPixels, m.HeightPixels, m.Density, portrait ? DisplayOrientation.Portrait : DisplayOrientation.Landscape,
                    portrait ? DisplayRotation.Rotation0 : DisplayRotation.Rotation90, 60);
            }
        }

        public static bool KeepScreenOn
        {
            get => Platform.CurrentActivity?.Window.Attributes.Flags.HasFlag(Android.Views.WindowManagerFlags.KeepScreenOn) ?? false;
            set
            {
                var window = Platform.CurrentActivity?.Window;
                if (value) window?.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
                else window?.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
            }
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>Internet when one of the phone's networks has it; Local when only a network without it (the device's Wi-Fi).</summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var cm = (Android.Net.ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);
                var caps = cm.GetAllNetworks().Select(cm.GetNetworkCapabilities).ToList();
                if (caps.Any(c => c.HasCapability(Android.Net.NetCapability.Internet))) return NetworkAccess.Internet;
                return caps.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        /// <summary>The person at the phone allows every request.</summary>
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual bool ShouldShowRationale() => false;
        }

        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();
    }
}

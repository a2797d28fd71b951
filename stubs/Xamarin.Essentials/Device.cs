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
        public static void Init(Activity activity, Bundle bundle) { CurrentActivity = activity; }
        /// <summary>
        /// Empty here; the real method hands the result on to Xamarin.Essentials' pending
        /// permission requests, which this stub never raises.
        /// </summary>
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
    }

    /// <summary>Told apart by name (a struct's own equality), as the keys of the dictionaries handed to FilePickerFileType.</summary>
    public readonly struct DevicePlatform
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }
        /// <summary>
        /// The real DevicePlatform's ToString gives the platform name; this struct keeps the
        /// default ToString, which gives the type name.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform macOS { get; } = new DevicePlatform("macOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string _name;
        DeviceIdiom(string name) { _name = name; }
        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");
        public static DeviceIdiom Desktop { get; } = new DeviceIdiom("Desktop");
        public bool Equals(DeviceIdiom other) => string.Equals(_name, other._name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DeviceIdiom i && Equals(i);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>The Android stand-in's rule (HeadlessPlatform.IsTablet), the one Forms.Init gives Xamarin.Forms' Device.Idiom.</summary>
        public static DeviceIdiom Idiom => Xamarin.Forms.Platform.Android.HeadlessPlatform.IsTablet ? DeviceIdiom.Tablet : DeviceIdiom.Phone;
    }

    /// <summary>
    /// The real enum starts with Unknown, so default(DisplayOrientation) is Unknown there but
    /// Portrait here.
    /// </summary>
    public enum DisplayOrientation { Portrait, Landscape }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, DisplayOrientation orientation) { Width = width; Height = height; Orientation = orientation; }
        public double Width { get; }
        public double Height { get; }
        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>In pixels, from the Android stand-in's DisplayMetrics.</summary>
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                var m = Android.Util.DisplayMetrics.Current;
                return new DisplayInfo(m.WidthPixels, m.HeightPixels, m.HeightPixels >= m.WidthPixels ? DisplayOrientation.Portrait : DisplayOrientation.Landscape);
            }
        }
    }

    /// <summary>
    /// The real enum also has Unknown, its default, and ConstrainedInternet.
    /// </summary>
    public enum NetworkAccess { None, Local, Internet }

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

    /// <summary>
    /// The real enum also has Unknown, its default, and Restricted.
    /// </summary>
    public enum PermissionStatus { Denied, Disabled, Granted }

    public static class Permissions
    {
        /// <summary>The person at the phone allows every request.</summary>
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();
    }
}

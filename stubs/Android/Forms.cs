// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init and the platform services): a headless Android platform for Xamarin.Forms.
// Forms.Init(context, bundle): installs Device.PlatformServices (main thread = Android.OS.Looper.MainLooper, see Looper.cs),
// Device.Info (display from Resources.System.DisplayMetrics), the system resources, and registers [assembly: ExportRenderer]
// and [assembly: Dependency] types of the loaded assemblies. Safe to call more than once.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object _lock = new object();
        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            lock (_lock)
            {
                Context = activity;
                if (IsInitialized) return;
                Looper.EnsureMainThread();
                // Load the app's referenced assemblies so their [assembly: Dependency] / ExportRenderer are found.
                foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
                    try { Assembly.Load(name); } catch (IOException) { }
                Device.PlatformServices = new HeadlessPlatformServices();
                Device.Info = new HeadlessDeviceInfo();
                Device.SetIdiom(HeadlessPlatform.IsTablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
                IsInitialized = true;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using Looper = global::Android.OS.Looper;
    using DisplayMetrics = global::Android.Util.DisplayMetrics;

    /// <summary>How the headless platform shows pages: laid out on the display, as the renderers would.</summary>
    public static class HeadlessPlatform
    {
        /// <summary>The display in device-independent units.</summary>
        public static Size ScreenSize => new Size(DisplayMetrics.Current.WidthPixels / DisplayMetrics.Current.Density, DisplayMetrics.Current.HeightPixels / DisplayMetrics.Current.Density);

        /// <summary>Tablet when the display's smallest width is at least 600 dp, as Android's resource qualifiers decide.</summary>
        public static bool IsTablet => Math.Min(ScreenSize.Width, ScreenSize.Height) >= 600;

        /// <summary>Marks the element (and its subtree) as having a native view, so it measures, as renderers do.</summary>
        public static void Attach(Element element, bool subtree = true)
        {
            if (element is VisualElement v && !((IVisualElementController)v).IsPlatformEnabled)
            {
                ((IVisualElementController)v).IsPlatformEnabled = true;
                // As the carousel renderer does: scrolling to a position makes that item the current one.
                if (v is CarouselView carousel)
                    carousel.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(CarouselView.Position))
                            carousel.CurrentItem = carousel.ItemsSource?.Cast<object>().ElementAtOrDefault(carousel.Position);
                    };
            }
            if (subtree)
                foreach (var child in ((IElementController)element).LogicalChildren.ToArray())
                    Attach(child);
        }

        /// <summary>Attaches a page shown full screen and lays it out to the display.</summary>
        public static void ShowFullScreen(Page page)
        {
            if (page == null) return;
            Attach(page);
            if (page is IFlyoutPageController flyout)
            {
                // As the flyout renderer does: the detail fills the screen, the flyout slides over most of it.
                flyout.DetailBounds = new Rectangle(Point.Zero, ScreenSize);
                flyout.FlyoutBounds = new Rectangle(0, 0, ScreenSize.Width * 0.8, ScreenSize.Height);
            }
            page.Layout(new Rectangle(Point.Zero, ScreenSize));
        }
    }

    public class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light; the Android platform follows the system's night mode instead.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);
        public Ticker CreateTicker() => new HeadlessTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// Fixed sizes that ignore targetElementType and useOldSizes; any size not listed gives 14.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            _ => 14,
        };

        /// <summary>
        /// Every name gives Color.Default, whereas the Android platform looks the name up among the
        /// system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new System.Net.Http.HttpClient();
            var response = await client.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage(global::Android.App.Application.Context.FilesDir.Path);

        public void OpenUriAction(Uri uri)
            => global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())).AddFlags(ActivityFlags.NewTask));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => (Forms.Context as global::Android.App.Activity)?.Finish();

        /// <summary>What the native widget would measure, in dp: text at ~0.55 em per character, Android's control heights.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            Size Text(string text, double fontSize, double padW, double padH, double minW, double minH, bool wrap)
            {
                double lineH = Math.Ceiling(fontSize * 1.2);
                var lines = (text ?? "").Split('\n');
                double w = lines.Max(l => l.Length) * fontSize * 0.55;
                int count = lines.Length;
                double avail = widthConstraint - padW;
                if (wrap && !double.IsInfinity(widthConstraint) && w > avail && avail > 0)
                {
                    count = lines.Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length * fontSize * 0.55 / avail)));
                    w = avail;
                }
                return new Size(Math.Max(minW, Math.Ceiling(w) + padW), Math.Max(minH, count * lineH + padH));
            }
            double Fill(double c, double fallback) => double.IsInfinity(c) ? fallback : c;

            Size size = view switch
            {
                Label l => Text(l.FormattedText?.ToString() ?? l.Text, l.FontSize, 0, 0, 0, 0, l.LineBreakMode == LineBreakMode.WordWrap || l.LineBreakMode == LineBreakMode.CharacterWrap),
                Button b => Text(b.Text, b.FontSize, 32, 24, 88, 48, false),
                Editor e => Text(string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text, e.FontSize, 8, 26, 0, 45, true),
                Entry e => Text(string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text, e.FontSize, 8, 26, 0, 45, false),
                Picker p => Text(p.SelectedItem?.ToString() ?? p.Title, p.FontSize, 8, 26, 0, 45, false),
                Switch => new Size(52, 32),
                CheckBox => new Size(32, 32),
                RadioButton r => Text(r.Content?.ToString(), r.FontSize, 32, 24, 0, 32, false),
                ActivityIndicator => new Size(48, 48),
                ProgressBar => new Size(Fill(widthConstraint, 100), 4),
                _ => new Size(Fill(widthConstraint, 0), Fill(heightConstraint, 0)),
            };
            return new SizeRequest(size, new Size(Math.Min(size.Width, 40), size.Height));
        }

        sealed class AppStorage : IIsolatedStorageFile
        {
            readonly string _root;
            public AppStorage(string root) { _root = root; }
            string P(string path) => Path.Combine(_root, path);
            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(P(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }

    /// <summary>Frames every 16 ms on the main loop, as Android's Choreographer does.</summary>
    sealed class HeadlessTicker : Ticker
    {
        Timer _timer;
        protected override void EnableTimer() => _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(-1)), null, 16, 16);
        protected override void DisableTimer() { _timer?.Dispose(); _timer = null; }
    }

    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        static DisplayMetrics M => DisplayMetrics.Current;
        public override Size PixelScreenSize => new Size(M.WidthPixels, M.HeightPixels);
        public override Size ScaledScreenSize => new Size(M.WidthPixels / M.Density, M.HeightPixels / M.Density);
        public override double ScalingFactor => M.Density;
    }

    /// <summary>Xamarin.Forms' Application asks for it; the app names none of the system styles (Device.Styles).</summary>
    sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

namespace Android.Util
{
    /// <summary>The display (Resources.System.DisplayMetrics on a phone); settable by a host or test.</summary>
    public class DisplayMetrics
    {
        /// <summary>
        /// This fixed default gives 1080/2.625 ≈ 411 by 2400/2.625 ≈ 914 dp, so IsTablet is false
        /// and the idiom is Phone unless a host sets another display before Forms.Init. A device
        /// reports its real screen.
        /// </summary>
        public static DisplayMetrics Current { get; set; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 2400, Density = 2.625f };
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}

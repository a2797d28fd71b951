/*
 * Hides, restores and colors the status bar of the activity that Xamarin.Essentials reports as
 * current. Hiding saves the window flags and replaces them with Fullscreen alone; showing puts
 * back the flags saved by the last hide.
 */
[assembly: Xamarin.Forms.Dependency(typeof(TRM.Droid.Services.StatusBarService))]
namespace TRM.Droid.Services
{
    using global::Android.Content.Res;
    using global::Android.Views;
    using Common.DependencyServiceInterfaces;
    using Xamarin.Essentials;
    using Window = global::Android.Views.Window;

    public class StatusBarService : IStatusBarService
    {
        /// <summary>
        /// Zero until the first hide, so calling show before any hide clears all window flags.
        /// </summary>
        private WindowManagerFlags _originalFlags;
        private bool _hidden;

        public StatusBarService()
        { 
        }

        public void ShowStatusBar(bool show)
        {
            var activity = Platform.CurrentActivity;
            var attrs = activity.Window.Attributes;
            if (show)
            {
                attrs.Flags = _originalFlags;
            }
            else
            {
                // A second hide keeps the flags saved by the first.
                if (!_hidden)
                    _originalFlags = attrs.Flags;
                attrs.Flags = WindowManagerFlags.Fullscreen;
            }
            _hidden = !show;
            // Assigning Attributes back is what makes the window apply the changed flags.
            activity.Window.Attributes = attrs;
        }

        public void SetStatusBarColor(System.Drawing.Color color)
        {
            // Status bar colors need API 21 or later, so older versions are left unchanged.
            if ((int)global::Android.OS.Build.VERSION.SdkInt < 21)
                return;
            var colorAndroid = ColorExtensions.ToPlatformColor(color);
            var activity = Platform.CurrentActivity;
            Window window = activity.Window;
            // The color shows only when DrawsSystemBarBackgrounds is set and TranslucentStatus is
            // cleared.
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            window.SetStatusBarColor(colorAndroid);
        }
    }
}

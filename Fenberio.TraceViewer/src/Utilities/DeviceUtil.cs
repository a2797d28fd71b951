/*
 * Decides from screen size and idiom whether the device counts as small, and on iOS phones sets
 * the status bar color to match orientation. The color is set through the platform's
 * IStatusBarService, and that call is posted to the main thread.
 */
using Prism.Mvvm;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Fenberio.TraceViewer.Utilities
{
	public static class DeviceUtil
    {
        public static bool IsASmallDevice()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var originalWidth = mainDisplayInfo.Width;
            var originalHeight = mainDisplayInfo.Height;

            // MainDisplayInfo is in pixels, so a 750x1334 phone counts as small because its width
            // is at most 768; a tablet never counts as small, whatever its size.
            return ((originalWidth <= 768 || originalHeight <= 768) && Xamarin.Essentials.DeviceInfo.Idiom != DeviceIdiom.Tablet);
        }

        public static void ChangeStatusProperty(double width, double height)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    // Width larger than height is taken as landscape, where the status bar is made
                    // transparent.
                    if (width > height)
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => DependencyService.Get<Common.DependencyServiceInterfaces.IStatusBarService>().SetStatusBarColor(Xamarin.Forms.Color.Transparent));
                    }
                    else
                    {

                        // In portrait the bar takes the "SecondryColor" application resource,
                        // looked up by that exact key.
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() => DependencyService.Get<Common.DependencyServiceInterfaces.IStatusBarService>().SetStatusBarColor((Color)Application.Current.Resources["SecondryColor"]));
                    }
                }
            }
        }
    }
}

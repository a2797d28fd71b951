/*
 * Subclasses the Forms flyout page renderer, forwarding only the Android context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TRM.Droid.Renderers
{
    public class CustomFlyoutPageRenderer : FlyoutPageRenderer
    {
        public CustomFlyoutPageRenderer(global::Android.Content.Context context) : base(context) { }
    }
}

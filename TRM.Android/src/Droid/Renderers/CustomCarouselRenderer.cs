/*
 * Subclasses the Forms carousel renderer for Android and only hands the native context to the base
 * class, adding no behaviour.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Content;
using Android.Views;
using Xamarin.CommunityToolkit.UI.Views;
using System.Linq.Expressions;
using Android.Graphics;
using Rg.Plugins.Popup.Extensions;

namespace TRM.Droid.Renderers
{
    public class CustomCarouselRenderer : CarouselViewRenderer
    { 
        public CustomCarouselRenderer(Context context) : base(context) {}
    }
}

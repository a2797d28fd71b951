/*
 * Android picker renderer that replaces the native background with a borderless drawable.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TRM.Droid.Renderers
{
    class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if(Control != null)
            {
                // To remove the border stroke
                GradientDrawable gd = new GradientDrawable();
                //transparent stroke
                gd.SetStroke(0, global::Android.Graphics.Color.Transparent); //0 is the width of the stroke
                // The GradientDrawable has no fill and a zero-width transparent stroke, so the
                // default underline or border disappears while the picker still works.
                this.Control.SetBackground(gd);
            }
        }
    }
}

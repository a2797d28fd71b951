/*
 * Android renderer for Forms editors that clears the native background and, on first attachment,
 * makes the text view scroll inside itself with a visible vertical scrollbar.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using TRM.Droid.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace TRM.Droid.Renderers
{
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            // Editor background set to normal frame style
            if (Control != null)
            {
                Control.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
            }
            // Runs only on first attachment, so a re-used renderer is not configured twice.
            if (e.OldElement == null)
            {
                Control.OverScrollMode = OverScrollMode.Never;
                Control.ScrollBarStyle = ScrollbarStyles.OutsideInset;
                Control.SetOnTouchListener(new DroidTouchListener());
                Control.VerticalScrollBarEnabled = true;
                // Lets the text view scroll its own content by touch instead of growing.
                Control.MovementMethod = ScrollingMovementMethod.Instance;
                Control.ScrollBarStyle = ScrollbarStyles.OutsideInset;

                // Create a TypedArray to hold the attributes defined by the Theme
                var typedArray = Control.Context.Theme.ObtainStyledAttributes(new int[0]);
                InitializeScrollbars(typedArray);
                // Returns the array to the pool; it must not be touched afterwards.
                typedArray.Recycle();
            }
        }
    }
}

/*
 * Stops the view's parent from intercepting a touch gesture until the finger lifts.
 */
namespace TRM.Droid.Util
{
    using System;
    using global::Android.Runtime;
    using global::Android.Views;

    public class DroidTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(View v, MotionEvent e)
        {
            v.Parent?.RequestDisallowInterceptTouchEvent(true);

            if (e.ActionMasked == MotionEventActions.Up)
            {
                v.Parent?.RequestDisallowInterceptTouchEvent(false);
            }

            // Returning false leaves the event to the view's own handling.
            return false;
        }
    }
}

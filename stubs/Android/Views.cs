// Stand-in for Mono.Android (Android.Views, Android.Graphics, Android.Widget, Android.Text): the window and the views 004's renderers touch.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Graphics
{
    /// <summary>Nothing here draws: colours are taken and not kept.</summary>
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a = 255) { }
        public static Color Transparent => default;
    }

    public class Rect
    {
        public int Left, Top, Right, Bottom;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public string FlattenToString() => $"{Left} {Top} {Right} {Bottom}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { }

    public class GradientDrawable : Drawable
    {
        /// <summary>
        /// The stroke is dropped here, unlike Android, where the drawable draws an outline of that
        /// width and colour.
        /// </summary>
        public void SetStroke(int width, Android.Graphics.Color color) { }
    }
}

namespace Android.Views
{
    using Android.Graphics;

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 0x400, TranslucentStatus = 0x4000000, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }

    public enum OverScrollMode { Never = 2 }
    public enum ScrollbarStyles { OutsideInset = 0x3000000 }
    [Flags]
    public enum MotionEventActions { Up = 1, Mask = 0xff }

    public class WindowManagerLayoutParams
    {
        public WindowManagerFlags Flags { get; set; }
    }

    public class Window
    {
        WindowManagerLayoutParams _attributes = new WindowManagerLayoutParams { Flags = WindowManagerFlags.DrawsSystemBarBackgrounds };
        internal Window(Context context) { DecorView = new View(context); }
        public View DecorView { get; }
        /// <summary>A copy, as on Android: changes take effect when assigned back.</summary>
        public WindowManagerLayoutParams Attributes
        {
            get => new WindowManagerLayoutParams { Flags = _attributes.Flags };
            set => _attributes = new WindowManagerLayoutParams { Flags = value.Flags };
        }
        public void AddFlags(WindowManagerFlags flags) => _attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => _attributes.Flags &= ~flags;
        /// <summary>
        /// The colour is dropped here, while on Android it paints the status bar behind the window.
        /// </summary>
        public void SetStatusBarColor(Color color) { }
    }

    /// <summary>
    /// Every View implements this here, unlike Android, where only ViewGroup and the view root are
    /// parents.
    /// </summary>
    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class ViewTreeObserver
    {
        public event EventHandler GlobalLayout;
        /// <summary>Raised after a layout pass (a view's RequestLayout, or a host).</summary>
        public void DispatchOnGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>No touch is delivered here (nothing is on a screen).</summary>
    public class MotionEvent
    {
        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
    }

    /// <summary>Nothing here draws or is touched: the look and touch settings are taken and not kept.</summary>
    public class View : Java.Lang.Object, IViewParent
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public IViewParent Parent { get; set; }
        /// <summary>
        /// Each view has its own observer here, while on Android the views attached to one window
        /// share their tree's observer.
        /// </summary>
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public OverScrollMode OverScrollMode { get; set; }
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }
        public void SetBackgroundColor(Color color) { }
        public void SetBackground(Android.Graphics.Drawables.Drawable background) { }
        public void SetOnTouchListener(IOnTouchListener listener) { }
        protected void InitializeScrollbars(Android.Content.Res.TypedArray a) { }

        /// <summary>
        /// This schedules no layout pass and raises no GlobalLayout, unlike Android, where the pass
        /// that follows ends by notifying the global layout listeners.
        /// </summary>
        public virtual void RequestLayout() { }

        /// <summary>The visible part of the window: the whole display of the device (DeviceDisplay's size).</summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
            => outRect.Set(0, 0, Android.Util.DisplayMetrics.Current.WidthPixels, Android.Util.DisplayMetrics.Current.HeightPixels);

        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }

        public interface IOnTouchListener { }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }
    public class ScrollingMovementMethod : IMovementMethod
    {
        public static ScrollingMovementMethod Instance { get; } = new ScrollingMovementMethod();
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    public enum ToastLength { Short = 0 }

    /// <summary>The texts of the shown toasts are recorded in Toast.Shown.</summary>
    public class Toast
    {
        static readonly List<string> _shown = new List<string>();
        public static IReadOnlyList<string> Shown { get { lock (_shown) return _shown.ToArray(); } }

        readonly string _text;
        Toast(string text) { _text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() { lock (_shown) _shown.Add(_text); }
    }
}

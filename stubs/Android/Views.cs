// Stand-in for Mono.Android (Android.Views, Android.Graphics, Android.Widget, Android.Text): the window and the views 004's renderers touch.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }
        public Color(byte r, byte g, byte b, byte a = 255) { ToArgb = (a << 24) | (r << 16) | (g << 8) | b; }
        public int ToArgb { get; }
        public byte A => (byte)(ToArgb >> 24);
        public byte R => (byte)(ToArgb >> 16);
        public byte G => (byte)(ToArgb >> 8);
        public byte B => (byte)ToArgb;
        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(-1);
        public static implicit operator int(Color c) => c.ToArgb;
        public override string ToString() => $"#{(uint)ToArgb:X8}";
    }

    public class Rect
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }
        public int Left, Top, Right, Bottom;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public string FlattenToString() => $"{Left} {Top} {Right} {Bottom}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Android.Graphics.Color color) { Color = color; }
        public Android.Graphics.Color Color { get; set; }
    }

    public class GradientDrawable : Drawable
    {
        public int StrokeWidth { get; private set; }
        public Android.Graphics.Color StrokeColor { get; private set; }
        public void SetStroke(int width, Android.Graphics.Color color) { StrokeWidth = width; StrokeColor = color; }
    }
}

namespace Android.Views
{
    using Android.Graphics;

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80, Fullscreen = 0x400, ForceNotFullscreen = 0x800, LayoutNoLimits = 0x200,
        TranslucentStatus = 0x4000000, TranslucentNavigation = 0x8000000, DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    [Flags]
    public enum SoftInput { AdjustUnspecified = 0, AdjustResize = 0x10, AdjustPan = 0x20, StateHidden = 0x2 }
    public enum OverScrollMode { Always = 0, IfContentScrolls = 1, Never = 2 }
    public enum ScrollbarStyles { InsideOverlay = 0, InsideInset = 0x1000000, OutsideOverlay = 0x2000000, OutsideInset = 0x3000000 }
    [Flags]
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Mask = 0xff }

    public class WindowManagerLayoutParams
    {
        public WindowManagerFlags Flags { get; set; }
        public SoftInput SoftInputMode { get; set; }
    }

    public class Window
    {
        WindowManagerLayoutParams _attributes = new WindowManagerLayoutParams { Flags = WindowManagerFlags.DrawsSystemBarBackgrounds };
        internal Window(Context context) { DecorView = new View(context); }
        public Context Context => DecorView.Context;
        public View DecorView { get; }
        /// <summary>A copy, as on Android: changes take effect when assigned back.</summary>
        public WindowManagerLayoutParams Attributes
        {
            get => new WindowManagerLayoutParams { Flags = _attributes.Flags, SoftInputMode = _attributes.SoftInputMode };
            set => _attributes = new WindowManagerLayoutParams { Flags = value.Flags, SoftInputMode = value.SoftInputMode };
        }
        public void AddFlags(WindowManagerFlags flags) => _attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => _attributes.Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => _attributes.Flags = (_attributes.Flags & ~mask) | (flags & mask);
        public void SetSoftInputMode(SoftInput mode) => _attributes.SoftInputMode = mode;
        public Color StatusBarColor { get; private set; }
        public void SetStatusBarColor(Color color) => StatusBarColor = color;
    }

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

    public class MotionEvent
    {
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; X = x; Y = y; }
        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public float X { get; }
        public float Y { get; }
        public float GetX() => X;
        public float GetY() => Y;
    }

    public class View : Java.Lang.Object, IViewParent
    {
        IOnTouchListener _touch;
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public IViewParent Parent { get; set; }
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public bool DisallowInterceptTouchEvent { get; private set; }
        public bool LayoutRequested { get; private set; }
        public OverScrollMode OverScrollMode { get; set; }
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; private set; }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) => DisallowInterceptTouchEvent = disallowIntercept;
        public void SetBackgroundColor(Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);
        public void SetBackground(Android.Graphics.Drawables.Drawable background) => Background = background;
        public void SetOnTouchListener(IOnTouchListener listener) => _touch = listener;
        protected void InitializeScrollbars(Android.Content.Res.TypedArray a) { }

        /// <summary>Delivers a touch: the listener first, as Android's dispatchTouchEvent does.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => _touch?.OnTouch(this, e) ?? false;

        public virtual void RequestLayout() { LayoutRequested = true; }

        /// <summary>The visible part of the window: the whole display of the device (DeviceDisplay's size).</summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
            => outRect.Set(0, 0, Android.Util.DisplayMetrics.Current.WidthPixels, Android.Util.DisplayMetrics.Current.HeightPixels);

        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        public void PerformAttachedToWindow() => OnAttachedToWindow();
        public void PerformDetachedFromWindow() => OnDetachedFromWindow();

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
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

namespace Android.Text { internal static class NamespacePlaceholder { } }

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
    }

    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>Shown toasts are recorded in Toast.Shown (and raised through ToastShown).</summary>
    public class Toast
    {
        static readonly List<string> _shown = new List<string>();
        public static IReadOnlyList<string> Shown { get { lock (_shown) return _shown.ToArray(); } }
        public static event Action<string> ToastShown;

        Toast(string text, ToastLength duration) { Text = text; Duration = duration; }
        public string Text { get; }
        public ToastLength Duration { get; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);
        public void Show() { lock (_shown) _shown.Add(Text); ToastShown?.Invoke(Text); }
    }
}

// Stand-in for SkiaSharp.Views.Forms: SKCanvasView painting off-screen onto a real SKSurface (density 1).
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public static readonly BindableProperty EnableTouchEventsProperty =
            BindableProperty.Create(nameof(EnableTouchEvents), typeof(bool), typeof(SKCanvasView), false);

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get => (bool)GetValue(EnableTouchEventsProperty); set => SetValue(EnableTouchEventsProperty, value); }

        // Pixel size of the drawing surface: the laid-out size at a density of 1.
        public SKSize CanvasSize => Width > 0 && Height > 0 ? new SKSize((float)Width, (float)Height) : SKSize.Empty;

        // Image produced by the last paint (null before the view had a size).
        public SKImage LastSnapshot { get; private set; }

        // Paints now: a surface of CanvasSize is handed to OnPaintSurface and its result kept in LastSnapshot.
        public void InvalidateSurface()
        {
            var size = CanvasSize;
            var info = new SKImageInfo((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            if (info.Width <= 0 || info.Height <= 0) return;
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
                LastSnapshot?.Dispose();
                LastSnapshot = surface.Snapshot();
            }
        }

        // Entry point for the platform input layer; delivered only when EnableTouchEvents is set.
        public void SendTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents) OnTouch(e);
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected virtual void OnTouch(SKTouchEventArgs e) => Touch?.Invoke(this, e);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) { Surface = surface; Info = info; }
        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction { Entered, Pressed, Moved, Released, Cancelled, Exited, WheelChanged }
    public enum SKTouchDeviceType { Touch, Mouse, Pen }
    public enum SKMouseButton { Unknown, Left, Middle, Right }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(long id, SKTouchAction type, SKMouseButton mouseButton, SKTouchDeviceType deviceType, SKPoint location, bool inContact, int wheelDelta = 0)
        {
            Id = id; ActionType = type; MouseButton = mouseButton; DeviceType = deviceType; Location = location; InContact = inContact; WheelDelta = wheelDelta;
        }
        public long Id { get; }
        public SKTouchAction ActionType { get; }
        public SKMouseButton MouseButton { get; }
        public SKTouchDeviceType DeviceType { get; }
        public SKPoint Location { get; }
        public bool InContact { get; }
        public int WheelDelta { get; }
        public bool Handled { get; set; }
    }
}

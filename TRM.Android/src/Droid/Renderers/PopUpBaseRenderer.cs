/*
 * Registered by the assembly attribute as the renderer for PopUpBase. While attached, it listens
 * to every global layout pass and reads the window's visible display frame, which shrinks when
 * something like the soft keyboard covers part of the window. When that frame differs from the
 * last one seen, it stores it and requests a new layout so the popup fits the visible area. Errors
 * in the handler are logged, not thrown.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Java.Lang;
using Fenberio.TraceViewer.DbModels;
using Fenberio.TraceViewer.Utilities;
using Rg.Plugins.Popup.Droid.Renderers;
using TRM.Droid.Renderers;
using Fenberio.TraceViewer.CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.Collections.Generic;

[assembly: ExportRenderer(typeof(PopUpBase), typeof(PopUpBaseRenderer))]
namespace TRM.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class PopUpBaseRenderer : PopupPageRenderer
    {
        /// <summary>
        /// Null until the first layout pass, so the first callback always counts as a change and
        /// requests layout.
        /// </summary>
        global::Android.Graphics.Rect LastVisibleRect;
        public PopUpBaseRenderer(Context context) : base(context) { }

        protected override void OnAttachedToWindow()
        {
            ViewTreeObserver.GlobalLayout += ViewTreeObserverGlobalLayout;
            base.OnAttachedToWindow();
        }

        /// <summary>
        /// Matches the subscription made on attach so a detached view gets no more layout
        /// callbacks.
        /// </summary>
        protected override void OnDetachedFromWindow()
        {
            ViewTreeObserver.GlobalLayout -= ViewTreeObserverGlobalLayout;
            base.OnDetachedFromWindow();
        }

        private void ViewTreeObserverGlobalLayout(object sender, System.EventArgs e)
        {
            try
            {
                // Throws if Context is not an Activity; the catch below logs it.
                Activity activity = (Activity)Context;
                global::Android.Views.View decorView = activity?.Window?.DecorView;
                global::Android.Graphics.Rect rect = new global::Android.Graphics.Rect();

                decorView?.GetWindowVisibleDisplayFrame(rect);
                // Compares flattened strings, e.g. "0 0 1080 1920" versus "0 0 1080 1100" after a
                // keyboard opens.
                if (LastVisibleRect?.FlattenToString() != rect.FlattenToString())
                {
                    LastVisibleRect = rect;
                    // The new layout fires GlobalLayout again, but the frame then matches, so it
                    // stops.
                    RequestLayout();
                }
            }
            catch (System.Exception ex)
            {
                // Both log entries carry status 401; the exception is swallowed after logging.
                LogDataModel ldm = new LogDataModel
                {
                    LogTitle = "PopupBase Renderer Error",
                    LogDate = System.DateTime.Now,
                    Logs = new List<Logs>()
                    {
                        new Logs { Key = "Status:", Value = "Failed", StatusId = 401 },
                        new Logs { Key = "Exception:", Value = ex.Message, StatusId = 401 }
                    },
                };
                LogUtil.AddLog(ldm);
            }
        }
    }
}

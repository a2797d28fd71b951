using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;

namespace Fenberio.TraceViewer.CustomRenderer
{
    /// <summary>
    /// Base of the app's sheet-style popups; the platform renderer adjusts its window.
    /// </summary>
    public class PopUpBase : PopupPage
    {
    }

    /// <summary>
    /// The move animation the popups use to slide in and out like a system dialog.
    /// </summary>
    public class SystemDialogAnimation : MoveAnimation
    {
    }
}

/*
 * Platform hook for showing or hiding the status bar and colouring it.
 */
namespace Common.DependencyServiceInterfaces
{
    public interface IStatusBarService
    {
        void ShowStatusBar(bool show);
        void SetStatusBarColor(System.Drawing.Color color);
    }
}

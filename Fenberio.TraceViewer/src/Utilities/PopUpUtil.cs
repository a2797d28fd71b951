/*
 * Holds a single static DisableClick flag that stays shared for the whole process.
 */
namespace Fenberio.TraceViewer.Utilities
{
    public static class PopUpUtil
    {
        public static bool DisableClick { get; set; } 

    }



}

/*
 * Two process-wide static flags, both false until some code sets them.
 */
namespace Common.GlobalFlags
{
    public static class ClsGlobalFlags
    {
        public static bool controlPopBackFlag;
        public static bool controlExitBackFlag;
    }
}

/*
 * Exposes one compile-time string constant, AppDir, on a static class.
 */
namespace Common.Constants
{
    public static class AppDirectory
    {
        public const string AppDir = "TRWe";
    }
}

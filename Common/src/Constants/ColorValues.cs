/*
 * Provides one compile-time hex color string constant, Gray, on a static class.
 */
namespace Common.Constants
{
    public static class ColorValues
    {
        public const string Gray = "#E5E5E5";
    }
}

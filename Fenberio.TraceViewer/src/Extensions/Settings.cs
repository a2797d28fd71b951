namespace Fenberio.TraceViewer.Extensions
{
    /// <summary>
    /// Language settings for XAML ({x:Static ext:Settings.LangSettings}).
    /// </summary>
    public static class Settings
    {
        public static LangSettings LangSettings { get; } = new LangSettings();
    }

    public class LangSettings
    {
        /// <summary>
        /// The texts are English, so layouts run left to right.
        /// </summary>
        public bool IsEnglish { get; set; } = true;
    }
}

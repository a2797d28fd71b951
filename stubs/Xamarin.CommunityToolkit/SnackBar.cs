// Stand-in for Xamarin.CommunityToolkit: snack bar options and DisplaySnackBarAsync.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public class MessageOptions
    {
        public string Message { get; set; }
        public Color Foreground { get; set; } = Color.Default;
        public Font Font { get; set; } = Font.Default;
        public Thickness Padding { get; set; }
    }

    public class ToastOptions
    {
        public MessageOptions MessageOptions { get; set; } = new MessageOptions();
        public Color BackgroundColor { get; set; } = Color.Default;
        public TimeSpan Duration { get; set; } = TimeSpan.FromMilliseconds(3000);
        public Thickness CornerRadius { get; set; }
    }

    public class SnackBarActionOptions
    {
        public string Text { get; set; }
        public Color ForegroundColor { get; set; } = Color.Default;
    }

    public class SnackBarOptions : ToastOptions
    {
        public IEnumerable<SnackBarActionOptions> Actions { get; set; } = Array.Empty<SnackBarActionOptions>();
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class VisualElementExtension
    {
        /// <summary>The messages of the snack bars shown, in order, as the person at the phone read them.</summary>
        public static List<string> Shown { get; } = new List<string>();

        // No screen here: the snack bar stays for its Duration and closes without an action tap (false).
        public static async Task<bool> DisplaySnackBarAsync(this VisualElement visualElement, SnackBarOptions snackBarOptions)
        {
            lock (Shown) Shown.Add(snackBarOptions.MessageOptions?.Message);
            await Task.Delay(snackBarOptions.Duration);
            return false;
        }
    }
}

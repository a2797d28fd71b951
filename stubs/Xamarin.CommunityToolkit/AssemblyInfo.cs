// Stand-in for Xamarin.CommunityToolkit: maps the toolkit XAML namespace to the CLR namespaces used through it.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        // Nothing to set up without a platform layer; kept for the host's init call.
        public static void Init() { }
    }
}

using Xamarin.Forms;

namespace Fenberio.TraceViewer.CustomRenderer
{
    // Own types so that platform renderers can restyle these controls (e.g. drop the underline).
    public class CustomCheckBox : CheckBox
    {
    }

    public class CustomEntry : Entry
    {
    }

    public class CustomPicker : Picker
    {
    }

    public class CustomEditor : Editor
    {
    }
}

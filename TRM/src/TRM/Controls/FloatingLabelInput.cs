using Xamarin.Forms;

namespace TRM.Controls
{
    /// <summary>
    /// Multi-line notes input (the project, header and footer notes of ProjectSettingPage).
    /// </summary>
    public class FloatingLabelInput : Editor
    {
    }
}

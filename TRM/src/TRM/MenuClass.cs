using System.Windows.Input;

namespace TRM
{
    /// <summary>
    /// Entry of the file menu (CustomMenuPage): a flyout item with a label, a glyph and the command
    /// its tap runs.
    /// </summary>
    public class MenuClass : Models.FlyoutPageItem
    {
        public string Name { get; set; }

        public string Icon { get; set; }

        public ICommand ClickEvent { get; set; }
    }
}

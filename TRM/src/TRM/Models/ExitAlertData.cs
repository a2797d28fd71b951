using System.Windows.Input;

namespace TRM.Models
{
    /// <summary>
    /// Carries the text and exit action for an exit confirmation alert.
    /// </summary>
    public class ExitAlertData
    {
        /// <summary>
        /// Gets or sets the Message
        /// </summary>
        public string  Message{ get; set; }
        /// <summary>
        /// Gets or sets the ExitCommand
        /// </summary>
        public ICommand ExitCommand { get; set; }
    }
}

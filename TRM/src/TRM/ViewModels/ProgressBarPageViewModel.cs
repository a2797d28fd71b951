/*
 * An empty bindable view model for the progress bar page, with no state or commands.
 */
using Prism.Mvvm;

namespace TRM.ViewModels
{
    public class ProgressBarPageViewModel: BindableBase
    {
        public ProgressBarPageViewModel()
        {
        }
    }
}

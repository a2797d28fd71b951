/*
 * An empty bindable view model that adds nothing to BindableBase.
 */
using Prism.Mvvm;

namespace TRM.ViewModels
{
    public class ExitAlertPageViewModel : BindableBase
    {
    }
}

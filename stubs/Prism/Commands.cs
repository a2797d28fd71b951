// Stand-in for Prism (Prism.Core): DelegateCommand and DelegateCommand<T>.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand : ICommand
    {
        readonly Action _execute;

        public DelegateCommand(Action executeMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
        }

        /// <summary>
        /// Nothing raises this event here: the stub has no RaiseCanExecuteChanged, which Prism's
        /// DelegateCommand offers.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void Execute() => _execute();

        bool ICommand.CanExecute(object parameter) => true;

        void ICommand.Execute(object parameter) => Execute();
    }

    public class DelegateCommand<T> : ICommand
    {
        readonly Action<T> _execute;
        readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>Runs the action; like Prism it does not consult canExecute.</summary>
        public void Execute(T parameter) => _execute(parameter);

        bool ICommand.CanExecute(object parameter) => _canExecute((T)parameter);

        void ICommand.Execute(object parameter) => Execute((T)parameter);
    }
}

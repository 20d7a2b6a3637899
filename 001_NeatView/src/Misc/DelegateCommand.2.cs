using System;
using System.Windows.Input;

namespace NeatView.Misc
{
    /// <summary>
    /// Routes the command to typed delegates. With no canExecute given, the command is always
    /// enabled.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        readonly Func<T, bool> _canExecute;
        readonly Action<T> _command;

        public DelegateCommand(Action<T> command, Func<T, bool> canExecute = null)
        {
            if (command == null)
            {
                throw new ArgumentNullException();
            }

            _canExecute = canExecute;
            _command = command;
        }

        /// <summary>
        /// Forwards to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own and
        /// nothing here raises the event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            // The parameter must be a T. For a value-type T, a null parameter throws on unboxing.
            _command((T)parameter);
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null) return true;
            return _canExecute((T)parameter);
        }
    }
}

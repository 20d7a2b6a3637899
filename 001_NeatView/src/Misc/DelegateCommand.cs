/*
 * Wraps delegates as WPF ICommand objects, in a parameterless form and a form that casts the
 * command parameter to T. An omitted canExecute means the command is always enabled.
 */
using System;
using System.Windows.Input;

namespace NeatView.Misc
{
	public class DelegateCommand : ICommand
	{
		private readonly Func<bool> _canExecute;
		private readonly Action _command;

		public DelegateCommand(Action command, Func<bool> canExecute = null)
		{
			if (command == null)
			{
				throw new ArgumentNullException();
			}

            _canExecute = canExecute;
			_command = command;
		}

		/// <summary>
		/// There is no event of its own: handlers go to CommandManager.RequerySuggested, so WPF
		/// re-queries CanExecute whenever it suggests a requery, not on an explicit notification.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public void Execute(object parameter)
		{
			_command();
		}

		public bool CanExecute(object parameter)
		{
            if (_canExecute == null) return true;
		    return _canExecute();
		}
	}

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

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            // The cast throws InvalidCastException for a parameter that is not a T. A null
            // parameter with a value-type T throws NullReferenceException, and CanExecute casts
            // the same way.
            _command((T)parameter);
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null) return true;
            return _canExecute((T)parameter);
        }
    }
}

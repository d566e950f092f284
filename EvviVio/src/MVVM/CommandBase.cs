/*
 * ICommand that runs a given delegate, optionally gated by a predicate; without a predicate the
 * command is always executable.
 */
using System;
using System.Windows.Input;

namespace EvviVio.MVVM
{
    public class CommandBase : ICommand
    {
        private readonly Action<object> _command;
        private readonly Func<object, bool> _canExecute;

        public CommandBase(Action<object> command, Func<object, bool> canExecute = null)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            _canExecute = canExecute;
            _command = command;
        }

        public void Execute(object parameter)
        {
            _command(parameter);
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
                return true;
            return _canExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwarded to CommandManager.RequerySuggested, so WPF rechecks CanExecute after input
            // and focus changes without this class raising the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}

using System;
using System.Windows.Input;

namespace TorveZo.Hqx.Notifications.Helpers
{
    /// <summary>
    /// Creates a delegate based command.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _command;
        private readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged
        {
            // Listeners are forwarded to CommandManager.RequerySuggested, so WPF re-queries
            // CanExecute by itself and the command never raises the event.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Creates a new delegate command.
        /// </summary>
        /// <param name="command">The method to invoke by this command.</param>
        /// <param name="canExecute">The method used to determine whether to allow the command to execute.</param>
        public DelegateCommand(Action command, Func<bool> canExecute = null)
        {
            // A command action is required; null throws ArgumentNullException.
            if (command == null)
                throw new ArgumentNullException();

            _canExecute = canExecute;
            _command = command;
        }

        /// <summary>
        /// Invokes the command.
        /// </summary>
        /// <param name="parameter">Not used.</param>
        public void Execute(object parameter)
        {
            _command.Invoke();
        }

        /// <summary>
        /// Determines whether the command can be invoked.
        /// </summary>
        /// <param name="parameter">Not used.</param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // A missing canExecute means the command can always run.
            return _canExecute == null || _canExecute.Invoke();
        }
    }
}

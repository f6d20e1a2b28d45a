/*
 * Wraps an Action as an ICommand whose executability is fixed when it is built. CanExecute returns
 * that flag and Execute runs the action, and both ignore their parameter.
 */
using System;
using System.Windows.Input;

namespace ModDownloader {
    public class CommandHandler : ICommand {
        private readonly Action _action;
        private readonly bool _canExecute;

        public CommandHandler(Action action, bool canExecute) {
            _action = action;
            _canExecute = canExecute;
        }

        // The flag never changes, so there is nothing to raise.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) {
            return _canExecute;
        }

        public void Execute(object parameter) {
            _action();
        }
    }
}

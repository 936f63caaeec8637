/*
 * Adapts a parameterless action to ICommand for WPF bindings.
 */
using System;
using System.Windows.Input;

namespace ObriNo.Core.UI.Infrastructure
{
    /// <summary>
    /// A command that runs an action, allowed while canExecute (if given) is true.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Raised only through RaiseCanExecuteChanged, so bound controls re-query CanExecute only
        /// when the owner calls it after its condition changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // Without a predicate the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            // The command parameter is ignored, because the action takes none.
            _execute();
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

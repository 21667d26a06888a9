/*
 * RedrawContext holds two flags that are always reset together. RelayCommand wraps an Action as an
 * ICommand and reports every call as executable.
 */
using System;
using System.Windows.Input;

namespace LSS.GUI
{
    public class RedrawContext
    {
        public bool fromRun, fromInvRun;
        public RedrawContext() => Clear();
        public void Clear() => fromRun = fromInvRun = false;
    }

    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public event EventHandler? CanExecuteChanged;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object? parameter) => true;
        public void Execute(object? parameter) => _execute();
        public void RaiseCanExecuteChanged()
        {
            // Lets the owner tell bound controls to query CanExecute again.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

/*
 * Wraps an Action as an ICommand: Execute runs the wrapped action and ignores its parameter, and
 * RaiseCanExecuteChanged fires CanExecuteChanged on demand, with this command as sender and empty
 * event args.
 */
using System;
using System.Windows.Input;


namespace DALDAREL.GUI
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute();

        public void RaiseCanExecuteChanged()
        {
            var ev = CanExecuteChanged;
            if (ev != null)
                ev(this, EventArgs.Empty);
        }
    }

}

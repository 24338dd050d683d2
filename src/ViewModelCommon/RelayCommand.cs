/*
 * Wraps an action as a WPF ICommand: Execute hands its parameter straight to the action,
 * CanExecute is fixed at true, and CanExecuteChanged handlers are attached to
 * CommandManager.RequerySuggested, so WPF's own requery timing drives them.
 */
using System;
using System.Windows.Input;

namespace Ixtelin.Synapse3.ViewModelCommon
{
    /* A command that is always executable and runs the given action with its parameter */
    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}

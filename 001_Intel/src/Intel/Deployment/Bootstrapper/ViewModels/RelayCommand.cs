/*
 * Provides an ICommand that wraps a parameterless action and an optional enable predicate. It
 * skips the action entirely when the current settings say NoInstall.
 */
using System;
using System.Windows.Input;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action execute)
            : this(execute, null)
        { }

        public RelayCommand(Action execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwarding to CommandManager.RequerySuggested makes WPF ask CanExecute again on its
            // own input events, so no explicit raise is needed.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            try
            {
                // With no predicate the command is always enabled. A predicate that throws
                // disables the command instead of failing the binding.
                return this.canExecute == null || this.canExecute(parameter);
            }
            catch { return false; }
        }

        public void Execute(object parameter)
        {
            // The parameter is ignored. In a NoInstall run the action never runs, so a
            // ModalInputViewModel button, for example, does not set its result.
            if (CommandSettings.Current.Action != IIFAction.NoInstall)
            {
                this.execute();
            }
        }
    }
}

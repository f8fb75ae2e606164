using System;
using System.Windows.Input;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// A command whose sole purpose is to relay its functionality to other
    /// objects by invoking delegates. The default return value for the CanExecute
    /// method is 'true'.  <see cref="RaiseCanExecuteChanged"/> needs to be called whenever
    /// <see cref="CanExecute"/> is expected to return a different value.
    /// </summary>
    public class RelayCommandWithParam : ICommand
    {
        private readonly Action<object> execute;
        private readonly Predicate<object> canExecute;

        /// <summary>
        /// Initializes a new instance of <see cref="RelayCommand"/>.
        /// Command execution is always permitted.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommandWithParam(Action<object> execute)
            : this(execute, null) { }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommandWithParam(Action<object> execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        //
        // Summary:
        //     Occurs when changes occur that affect whether or not the command should execute.
        //     Delegates CanExecuteChanged to CommandManager - read documentation: https://msdn.microsoft.com/en-us/library/system.windows.input.command_methods(v=vs.110).aspx
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Determines whether this <see cref="RelayCommand"/> can execute in its current state.
        /// </summary>
        /// <param name="parameter">
        /// Data used by the command. If the command does not require data to be passed, this
        /// object can be set to null.
        /// </param>
        /// <returns>True if this command can be executed; otherwise, false.</returns>
        [System.Diagnostics.DebuggerStepThroughAttribute]
        public bool CanExecute(object parameter)
        {
            try
            {
                return canExecute == null || canExecute(parameter);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Executes the <see cref="RelayCommand"/> on the current command target.
        /// </summary>
        /// <param name="parameter">
        /// Data used by the command.  If the command does not require data to be passed, this
        /// object can be set to null.
        /// </param>
        public void Execute(object parameter)
        {
            // if barebones install, we don't want to allow the "Install" button to be clickable at all
            // this bugfix required because the "Install" button is a part of the nav bar and therefor cannot switch
            // out the button style (like the basic button "Install" does) without refactoring the entire nav bar
            if (CommandSettings.Current.Action != IIFAction.NoInstall)
            {
                execute(parameter);
            }
        }
    }
}

using System;
using System.Windows.Input;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// A command of the /noinstall preview window. Unlike RelayCommand it runs in a NoInstall run,
    /// where every other command is inert.
    /// </summary>
    public class NoInstallCommand : ICommand
    {
        private readonly Action execute;

        public NoInstallCommand(Action execute)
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
            this.execute();
        }
    }
}

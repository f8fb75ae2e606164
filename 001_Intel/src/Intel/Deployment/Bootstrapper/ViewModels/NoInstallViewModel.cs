/*
 * Runs the navigation for the screen shown when nothing is to be installed. It swaps the base
 * Back, Next and Close commands for NoInstallCommand wrappers.
 */
namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class NoInstallViewModel : BaseViewModel
    {
        #region Helper Methods

        protected override void UpdateCommands()
        {
            BackCommand = new NoInstallCommand( () => DoNoInstallBackCommand() );
            NextCommand = new NoInstallCommand( () => DoNoInstallNextCommand() );
            CloseCommand = new NoInstallCommand( () => DoNoInstallCloseCommand() );
        }

        protected virtual void DoNoInstallBackCommand()
        {
            if ( Wizard != null )
            {
                Wizard.PreviousView();
            }
        }

        /// <summary>
        /// On the last view, Next acts as Close.
        /// </summary>
        protected virtual void DoNoInstallNextCommand()
        {
            if ( Wizard != null )
            {
                if ( Wizard.HasNextView )
                {
                    Wizard.NextView();
                }
                else
                {
                    DoNoInstallCloseCommand();
                }
            }
        }

        /// <summary>
        /// Closes NoInstallView before the Wizard itself. Like the other handlers, it does nothing
        /// when Wizard is null.
        /// </summary>
        protected virtual void DoNoInstallCloseCommand()
        {
            if ( Wizard != null )
            {
                Wizard.NoInstallView.Close();
                Wizard.Close();
            }
        }

        #endregion
    }
}

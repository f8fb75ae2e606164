/*
 * Reuses the finish page but replaces its message, button text and Next action with restart ones.
 * Each way out stores a result code in BA.Current.Result, then closes the wizard.
 */
using Intel.Deployment.Bootstrapper.Models;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// Ends a setup that needs a restart: Next restarts now (1641), Close leaves the restart for
    /// later (3010).
    /// </summary>
    public class RestartViewModel : FinishViewModel
    {
        private const int RebootInitiated = 1641;
        private const int RebootRequired = 3010;

        /// <summary>
        /// Runs after FinishViewModel's constructor, so these assignments replace what the base
        /// chose, including any launch offer.
        /// </summary>
        public RestartViewModel(Wizard wizard, IIFAction action) : base(wizard, action)
        {
            Message = string.Format(Resource.RestartView_Message, Bundle.Name, Bundle.Version);
            NextActionText = Resource.Button_RestartNow;
            NextAction = () => EndSetup(RebootInitiated);
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            if (Wizard != null)
            {
                CloseCommand = new RelayCommand(() => EndSetup(RebootRequired));
            }
        }

        private void EndSetup(int result)
        {
            BA.Current.Result = result;
            Wizard.Close();
        }
    }
}

using System.ComponentModel;
using Intel.Deployment.Bootstrapper.Models;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// Tells the error that ended setup: the message from the resources for the error code,
    /// else the operating system's text for it. Next exits setup.
    /// </summary>
    public class ErrorViewModel : ResultViewModel
    {
        public ErrorViewModel(Wizard wizard, int error)
        {
            Wizard = wizard;
            ErrorCode = error;

            if (!IsInDesignMode)
            {
                Message = GetMessage(error);
                NextActionText = Resource.Button_Exit;
                NextAction = () => Wizard.Close();
            }
        }

        public int ErrorCode { get; private set; }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            // The interrupted work has ended: there is nothing to go back to.
            BackCommand = null;
        }

        private string GetMessage(int error)
        {
            var message = ResourceStrings.GetString(IIFError.ResourceIdErrorMessageIndicator + error);

            if (message == null)
            {
                return string.Format(Resource.ErrorMessage_Unknown, new Win32Exception(error).Message);
            }

            return string.Format(message, Bundle.Name, Bundle.InstalledVersion);
        }
    }
}

using Intel.Deployment.Bootstrapper.Models;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// Tells the outcome of a completed action. Next finishes setup, or launches the bundle's
    /// application where the bundle offers it after an install.
    /// </summary>
    public class FinishViewModel : ResultViewModel
    {
        public FinishViewModel(Wizard wizard, IIFAction action)
        {
            Wizard = wizard;

            if (!IsInDesignMode)
            {
                var launch = action == IIFAction.Install && Bundle.LaunchApplicationUIEnabled;

                var message = GetMessage(action);

                // The product messages and the launch text each end in the closing line: show it once.
                Message = launch ? message.Substring(0, message.LastIndexOf("\n\n")) + "\n\n" + Resource.FinishView_Message_Launch : message;
                NextActionText = launch ? Resource.Button_Launch : Resource.Button_Finish;
                NextAction = launch ? (System.Action)BA.Current.LaunchApprovedExe : () => Wizard.Close();
            }
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            // The action is done: there is nothing to go back to.
            BackCommand = null;
        }

        private string GetMessage(IIFAction action)
        {
            switch (action)
            {
                case IIFAction.Install:
                    return string.Format((Bundle.InstalledVersion != null) ? Resource.FinishView_Message_Product_Update : Resource.FinishView_Message_Product_Install, Bundle.Name, Bundle.Version);
                case IIFAction.Modify:
                    return string.Format(Resource.FinishView_Message_Product_Modify, Bundle.Name, Bundle.Version);
                case IIFAction.Repair:
                    return string.Format(Resource.FinishView_Message_Product_Repair, Bundle.Name);
                case IIFAction.Uninstall:
                    return string.Format(Resource.FinishView_Message_Product_Uninstall, Bundle.Name);
                case IIFAction.Extract:
                case IIFAction.ExtractInf:
                case IIFAction.ExtractMup:
                    return Resource.FinishView_Message_Extract + "\n\n" + Resource.FinishView_ClickFinish;
                default:
                    return Resource.FinishView_ClickFinish;
            }
        }
    }
}

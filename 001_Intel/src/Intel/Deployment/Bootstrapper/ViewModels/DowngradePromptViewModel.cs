namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// Tells that a newer version is installed. Next goes on with the downgrade; Cancel refuses it,
    /// and setup ends with DowngradeRefused.
    /// </summary>
    public class DowngradePromptViewModel : BaseViewModel
    {
        public DowngradePromptViewModel()
        {
            if (!IsInDesignMode)
            {
                Message = string.Format(Resource.DowngradePromptView_Message, Bundle.Name, Bundle.InstalledVersion, Bundle.Version);
            }
            NextActionText = Resource.Button_Downgrade;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            if (Wizard != null)
            {
                BackCommand = null;
                CancelSetupCommand = new RelayCommand(RefuseDowngrade);
                CloseCommand = CancelSetupCommand;
            }
        }

        private void RefuseDowngrade()
        {
            BA.Current.Result = IIFError.DowngradeRefused;
            Wizard.Close();
        }
    }
}

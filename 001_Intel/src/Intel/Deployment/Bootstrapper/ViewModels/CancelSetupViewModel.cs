namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// Asks whether to leave setup. Next confirms: running work is cancelled through its progress
    /// view, else the wizard is cancelled. Back and Cancel return to the interrupted view.
    /// </summary>
    public class CancelSetupViewModel : BaseViewModel
    {
        public CancelSetupViewModel()
        {
            Message = Resource.CancelSetupView_PromptMessage;
            NextActionText = Resource.Button_Exit;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            if (Wizard != null)
            {
                NextCommand = new RelayCommand(ConfirmCancel);
                CancelSetupCommand = new RelayCommand(Wizard.PreviousView);
                CloseCommand = null;
            }
        }

        private void ConfirmCancel()
        {
            Wizard.PreviousView();

            var progress = Wizard.CurrentView.ViewModel as ProgressViewModel;

            if (progress != null)
            {
                progress.Cancel();
            }
            else
            {
                Wizard.Cancel();
            }
        }
    }
}

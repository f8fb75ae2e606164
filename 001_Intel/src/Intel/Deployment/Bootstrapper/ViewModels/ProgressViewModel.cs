using System.Windows;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// Base of the progress views' models: a percentage to show, no Back or Next while the work
    /// runs, and a hook for a confirmed cancel.
    /// </summary>
    public class ProgressViewModel : BaseViewModel
    {
        public static readonly DependencyProperty ProgressProperty =
            DO.DependencyPropertyRegister<ProgressViewModel, double>("Progress");

        public double Progress
        {
            get { return (double)this.GetValueThreadSafe(ProgressProperty); }
            set { this.SetValueThreadSafe(ProgressProperty, value); }
        }

        /// <summary>
        /// Called when the user has confirmed that setup is to be cancelled while this view shows.
        /// </summary>
        public void Cancel()
        {
            OnProgressCancelled();
        }

        /// <summary>
        /// By default the wizard is cancelled at once.
        /// </summary>
        protected virtual void OnProgressCancelled()
        {
            Wizard.Cancel();
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            // The work moves the wizard on by itself; leaving it goes through Cancel.
            BackCommand = null;
            NextCommand = null;
            CloseCommand = null;
        }
    }
}

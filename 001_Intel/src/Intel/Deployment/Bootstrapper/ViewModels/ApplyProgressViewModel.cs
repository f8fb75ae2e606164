/*
 * Model of the apply progress page. Its message depends on the requested action. Its engine
 * progress handler copies the overall percentage into Progress and answers Cancel once the user
 * has confirmed leaving.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// Shows the overall progress of the apply phase; a cancel is handed to the engine through the
    /// next progress callback, and the engine then rolls back.
    /// </summary>
    public class ApplyProgressViewModel : ProgressViewModel
    {
        /// <summary>
        /// Set by a confirmed cancel and read in each progress callback; volatile lets the handler
        /// see the write without a lock. It is never reset, so every later callback answers Cancel.
        /// </summary>
        private volatile bool Cancelled;

        public ApplyProgressViewModel()
        {
            if (!IsInDesignMode)
            {
                Message = GetMessage(CommandSettings.Current.Action);

                BA.Current.Progress += (s, e) =>
                {
                    lock (ProgressMutex)
                    {
                        Progress = e.OverallPercentage;
                    }

                    if (Cancelled)
                    {
                        e.Result = Result.Cancel;
                    }
                };
            }
        }

        protected override void OnProgressCancelled()
        {
            Cancelled = true;
        }

        private string GetMessage(IIFAction action)
        {
            switch (action)
            {
                case IIFAction.Install:
                    // With a version already installed, the update text is shown with the new
                    // version. Modify and Repair share one text, and any other action leaves
                    // Message null.
                    return (Bundle.InstalledVersion != null)
                        ? string.Format(Resource.ProgressView_Message_Update, Bundle.Name, Bundle.Version)
                        : string.Format(Resource.ProgressView_Message_Install, Bundle.Name);
                case IIFAction.Modify:
                case IIFAction.Repair:
                    return string.Format(Resource.ProgressView_Message_Repair, Bundle.Name);
                case IIFAction.Uninstall:
                    return string.Format(Resource.ProgressView_Message_Uninstall, Bundle.Name);
                default:
                    return null;
            }
        }
    }
}

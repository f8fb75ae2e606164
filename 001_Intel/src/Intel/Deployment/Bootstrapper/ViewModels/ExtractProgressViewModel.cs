using System.Windows;

using Intel.Deployment.Bootstrapper.Models;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class ExtractProgressViewModel : ProgressViewModel
    {
        public ExtractProgressViewModel()
        {
            BA.Current.ExtractProgress += ExtractModel_Progress;
        }

        private void ExtractModel_Progress( object sender, ExtractProgressEventArgs e )
        {
            try
            {
                lock ( ProgressMutex )
                {
                    Progress = e.ProgressPercentage;
                }
            }
            catch { }
        }
    }
}

/*
 * Copies each extraction progress percentage into Progress under ProgressMutex.
 */
using System.Windows;

using Intel.Deployment.Bootstrapper.Models;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class ExtractProgressViewModel : ProgressViewModel
    {
        public ExtractProgressViewModel()
        {
            BA.Current.ExtractProgress += OnExtractProgress;
        }

        private void OnExtractProgress( object sender, ExtractProgressEventArgs e )
        {
            // Exceptions are swallowed so a failed update never escapes the event handler.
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

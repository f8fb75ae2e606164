/*
 * Handles a package or container source that cannot be found. With full display it asks the user
 * to locate the file, and otherwise it leaves the decision to the engine by answering Result.None.
 */
using System.IO;
using System.Windows;
using System.Windows.Threading;

using Intel.Deployment.Bootstrapper.Models;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class ResolveSourceViewModel : BaseViewModel
    {
        private void ResolveSource( ResolveSourceEventArgs args )
        {
            if ( BA.Current.CommandSettings.Display == Display.Full )
            {
                OpenFileDialog dialog = new OpenFileDialog();
                {
                    dialog.DefaultExt = ".exe";
                    dialog.Filter = "Executable Files (*.exe)|*.exe|All Files (*)|*";                    

                    DirectoryInfo parentInfo = Directory.GetParent( args.LocalSource );

                    // When the missing file's folder still exists, the dialog opens there with the
                    // old path filled in.
                    if ( parentInfo.Exists )
                    {
                        dialog.InitialDirectory = parentInfo.FullName;
                        dialog.FileName = args.LocalSource;
                    }

                    // ShowDialog returns a nullable bool, so both cancel (false) and null count as
                    // a refusal.
                    if ( true == dialog.ShowDialog() )
                    {
                        // The engine is given the chosen file, then Retry asks it to try the
                        // source again. Any refusal aborts.
                        Engine.SetLocalSource( args.PackageOrContainerId, args.PayloadId, dialog.FileName );

                        args.Result = Result.Retry;
                    }
                    else
                    {
                        args.Result = Result.Abort;
                    }
                }
            }
            else
            {
                args.Result = Result.None;
            }
        }
    }
}

/*
 * A View subclass that has only an empty parameterless constructor and no members of its own.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Intel.Deployment.Bootstrapper.Views;
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    public class ProgressView : View
    {
        #region Constructors
        public ProgressView()
        {
        }
        #endregion
    }
}

/*
 * A view based on InteractiveView that adds no members of its own. Both constructors only pass
 * through to the base, one of them with a view model.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    public class InterruptingView : InteractiveView
    {
        #region Constructors
        public InterruptingView() : base()
        {
        }

        public InterruptingView(BaseViewModel viewModel) : base(viewModel)
        {
        }
        #endregion
    }
}

using System;
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// A view the user acts on: Back can return to it, and its Next button can be given its own
    /// action, text and elevation shield.
    /// </summary>
    public class InteractiveView : View
    {
        #region Constructors
        public InteractiveView() : base()
        {
        }

        public InteractiveView(BaseViewModel viewModel) : base(viewModel)
        {
        }
        #endregion

        #region Client Interface
        public Action NextAction
        {
            get { return ViewModel.NextAction; }
            set { ViewModel.NextAction = value; }
        }

        public bool NextActionRequiresElevation
        {
            get { return ViewModel.NextActionRequiresElevation; }
            set { ViewModel.NextActionRequiresElevation = value; }
        }

        public string NextActionText
        {
            get { return ViewModel.NextActionText; }
            set { ViewModel.NextActionText = value; }
        }
        #endregion
    }
}

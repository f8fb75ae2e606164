/*
 * Finish page whose model gets a null wizard; the wizard's Attach sets it when the page is added
 * or shown. The parameterless form takes the action from CommandSettings.Current.
 */
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for FinishView.xaml: the outcome of the completed action.
    /// </summary>
    [NoInstallViewName("Finish")]
    public partial class FinishView : InteractiveView
    {
        #region Constructors
        public FinishView() : this(CommandSettings.Current.Action) { }
        /// <summary>
        /// The action is appended to the preview name, so a name of Finish becomes "Finish
        /// (Install)" for an install.
        /// </summary>
        public FinishView(IIFAction action) : base(new FinishViewModel(null, action))
        {
            NoInstallViewName += " (" + action + ")";
            ViewModel.BannerSubtitle = Resource.FinishView_BannerSubtitle;
            InitializeComponent();
        }
        #endregion
    }
}

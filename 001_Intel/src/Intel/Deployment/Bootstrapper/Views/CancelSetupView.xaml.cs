using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for CancelSetupView.xaml: asks whether to leave the unfinished setup.
    /// </summary>
    [NoInstallViewName("Cancel Setup")]
    public partial class CancelSetupView : InterruptingView
    {
        public CancelSetupView() : base(new CancelSetupViewModel())
        {
            ViewModel.BannerSubtitle = Resource.CancelSetupView_BannerSubtitle;
            InitializeComponent();
        }
    }
}

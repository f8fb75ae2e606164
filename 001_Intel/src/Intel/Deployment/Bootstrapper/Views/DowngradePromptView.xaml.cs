using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for DowngradePromptView.xaml: a newer version is installed; Next
    /// downgrades, Cancel refuses.
    /// </summary>
    [NoInstallViewName("Downgrade Prompt")]
    public partial class DowngradePromptView : InterruptingView
    {
        public DowngradePromptView() : base(new DowngradePromptViewModel())
        {
            ViewModel.BannerSubtitle = Resource.DowngradePromptView_BannerSubtitle;
            InitializeComponent();
        }
    }
}

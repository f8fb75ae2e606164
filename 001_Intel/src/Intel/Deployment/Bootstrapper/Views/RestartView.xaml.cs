using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for RestartView.xaml: setup has completed and needs a restart.
    /// </summary>
    [NoInstallViewName("Restart")]
    public partial class RestartView : InteractiveView
    {
        public RestartView() : base(new RestartViewModel(null, CommandSettings.Current.Action))
        {
            ViewModel.BannerSubtitle = Resource.FinishView_BannerSubtitle;
            InitializeComponent();
        }
    }
}

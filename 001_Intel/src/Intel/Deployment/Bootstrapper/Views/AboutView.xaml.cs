using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml: versions, drivers, license and readme; OK leaves setup.
    /// </summary>
    [NoInstallViewName("About")]
    public partial class AboutView : InteractiveView
    {
        public AboutView() : base(new AboutViewModel())
        {
            ViewModel.BannerSubtitle = Resource.AboutView_BannerSubtitle;
            NextActionText = Resource.Button_OK;
            NextAction = () => ViewModel.Wizard.Close();
            InitializeComponent();
        }
    }
}

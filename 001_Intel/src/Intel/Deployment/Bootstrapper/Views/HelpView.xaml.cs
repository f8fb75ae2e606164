using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for HelpView.xaml: the command-line switches; OK leaves setup.
    /// </summary>
    [NoInstallViewName("Help")]
    public partial class HelpView : InteractiveView
    {
        public HelpView() : base(new BaseViewModel())
        {
            ViewModel.BannerSubtitle = Resource.HelpView_BannerSubtitle;
            NextActionText = Resource.Button_OK;
            NextAction = () => ViewModel.Wizard.Close();
            InitializeComponent();
        }
    }
}

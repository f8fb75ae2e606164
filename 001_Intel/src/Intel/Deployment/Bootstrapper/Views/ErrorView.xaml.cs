using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for ErrorView.xaml: the error that ended setup; Next exits.
    /// </summary>
    [NoInstallViewName("Error")]
    public partial class ErrorView : InterruptingView
    {
        public ErrorView(int errorCode) : base(new ErrorViewModel(null, errorCode))
        {
            NoInstallViewName += ": " + errorCode;
            ViewModel.BannerSubtitle = Resource.ErrorView_BannerSubtitle;
            InitializeComponent();
        }
    }
}

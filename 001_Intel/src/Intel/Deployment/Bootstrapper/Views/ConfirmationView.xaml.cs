using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for ConfirmationView.xaml: the packages and what is requested for each,
    /// before Next starts the action.
    /// </summary>
    [NoInstallViewName("Confirmation")]
    public partial class ConfirmationView : InteractiveView
    {
        public ConfirmationView() : base(new ConfirmationViewModel())
        {
            ViewModel.BannerSubtitle = string.Format(Resource.ConfirmationView_BannerSubtitle, BA.Current.Bundle.Name);
            InitializeComponent();
        }
    }
}

using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for LicenseView.xaml: the bundle's license; Next accepts it.
    /// </summary>
    [NoInstallViewName("License")]
    public partial class LicenseView : InteractiveView
    {
        public LicenseView() : base(new ResourceStringViewModel(BA.Current.Bundle.ResourceId_License))
        {
            ViewModel.BannerSubtitle = Resource.LicenseView_BannerSubtitle;
            NextActionText = Resource.Button_Accept;
            InitializeComponent();
        }
    }
}

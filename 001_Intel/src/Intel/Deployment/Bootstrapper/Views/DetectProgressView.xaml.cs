/*
 * Progress page paired with DetectProgressViewModel: it assigns the model itself, which must
 * happen before the subtitle is set on it, then loads the XAML.
 */
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for DetectProgressView.xaml
    /// </summary>
    [NoInstallViewName("Detect Progress")]
    public partial class DetectProgressView : ProgressView
    {
        public DetectProgressView()
        {
            ViewModel = new DetectProgressViewModel();
            ViewModel.BannerSubtitle = Resource.DetectProgressView_BannerSubtitle;
            InitializeComponent();
        }
    }
}

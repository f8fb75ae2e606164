/*
 * Progress page paired with ExtractProgressViewModel. It reuses the general progress subtitle that
 * the apply page shows, rather than a subtitle of its own, then loads the XAML.
 */
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for ExtractProgressView.xaml
    /// </summary>
    [NoInstallViewName("Extract Progress")]
    public partial class ExtractProgressView : ProgressView
    {
        public ExtractProgressView()
        {
            ViewModel = new ExtractProgressViewModel();
            ViewModel.BannerSubtitle = Resource.ProgressView_BannerSubtitle;
            InitializeComponent();
        }
    }
}

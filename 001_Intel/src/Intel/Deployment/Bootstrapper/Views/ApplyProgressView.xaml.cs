/*
 * Progress page of the apply phase: it creates its ApplyProgressViewModel itself rather than
 * through a base constructor, then sets the subtitle and loads the XAML.
 */
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for ApplyProgressView.xaml
    /// </summary>
    [NoInstallViewName("Apply Progress")]
    public partial class ApplyProgressView : ProgressView
    {
        public ApplyProgressView()
        {
            ViewModel = new ApplyProgressViewModel();
            ViewModel.BannerSubtitle = Resource.ProgressView_BannerSubtitle;
            InitializeComponent();
        }
    }
}

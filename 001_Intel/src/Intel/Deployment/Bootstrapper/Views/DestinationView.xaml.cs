/*
 * Pairs the page with a new DestinationViewModel through the InteractiveView constructor, so Back
 * can return here. It then sets the banner subtitle and loads the XAML.
 */
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for DestinationView.xaml: the installation folder.
    /// </summary>
    [NoInstallViewName("Destination")]
    public partial class DestinationView : InteractiveView
    {
        public DestinationView() : base(new DestinationViewModel())
        {
            ViewModel.BannerSubtitle = Resource.DestinationView_BannerSubtitle;
            InitializeComponent();
        }
    }
}

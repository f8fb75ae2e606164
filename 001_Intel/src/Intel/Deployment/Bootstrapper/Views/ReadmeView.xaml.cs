/*
 * Shows the bundle's readme through a view model built from the bundle's readme resource id, and
 * sets the banner subtitle before the XAML loads.
 */
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for ReadmeView.xaml: the bundle's readme.
    /// </summary>
    [NoInstallViewName("Readme")]
    public partial class ReadmeView : InteractiveView
    {
        public ReadmeView() : base(new ResourceStringViewModel(BA.Current.Bundle.ResourceId_Readme))
        {
            ViewModel.BannerSubtitle = Resource.ReadmeView_BannerSubtitle;
            InitializeComponent();
        }
    }
}

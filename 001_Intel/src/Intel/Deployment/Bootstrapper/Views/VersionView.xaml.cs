/*
 * Code-behind for a view tagged with NoInstallViewName "Version", whose data context is a
 * VersionViewModel built from the wizard.
 */
using System.Windows;
using System.Windows.Controls;

using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for VersionView.xaml
    /// </summary>
    [NoInstallViewName("Version")]
    public partial class VersionView : View
    {
        public VersionView(Models.Wizard mainViewModel)
        {
            // Assigned before InitializeComponent, so XAML bindings already have this context when
            // the elements are created.
            DataContext = new VersionViewModel(mainViewModel);
            InitializeComponent();
        }
    }
}

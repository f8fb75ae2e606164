using System.Windows;
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// The /noinstall preview window: names the view the main window shows and steps through every
    /// view of the wizard, while the views' own commands stay inert.
    /// </summary>
    public partial class NoInstallView : Window
    {
        public NoInstallView()
        {
            DataContext = new NoInstallViewModel();
            InitializeComponent();
        }

        public NoInstallViewModel ViewModel
        {
            get { return (NoInstallViewModel)DataContext; }
        }
    }
}

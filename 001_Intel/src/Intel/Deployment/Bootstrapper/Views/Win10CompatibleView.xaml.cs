/*
 * Hosts the Windows 10 compatibility page: the main constructor binds a Win10ViewModel and hides
 * the current-OS label and value when the model's isOverIndexBuild is set.
 */
using Intel.Deployment.Bootstrapper.ViewModels;
using System.Windows;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Win10CompatibleView.xaml 的交互逻辑
    /// </summary>
    [NoInstallViewName("Error")]
    public partial class Win10CompatibleView:InterruptingView
    {
        public Win10CompatibleView(Models.Wizard mainViewModel,int error):base()
        {
            bool isOverIndexBuild = false;
            var viewModel = new Win10ViewModel(mainViewModel, error);
            if (viewModel.isOverIndexBuild)
            {
                isOverIndexBuild = true;
            }
            InitializeComponent();
            this.DataContext = viewModel;
            // Hiding must come after InitializeComponent, because the named controls are created
            // there.
            if (isOverIndexBuild)
            {
                CurrentOSText.Visibility = Visibility.Hidden;
                CurrentOSValue.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Loads the markup without setting a DataContext.
        /// </summary>
        public Win10CompatibleView()
            : base()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * A minimal View carrying a plain BaseViewModel, with or without a wizard, that does nothing
 * beyond loading its XAML.
 */
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for Testview.xaml
    /// </summary>
    [NoInstallViewName("Testing...")]
    public partial class TestView : View
    {
        #region Constructors
        public TestView() : base(new BaseViewModel()) { InitializeComponent(); }
        public TestView(Models.Wizard wizard) : base(new BaseViewModel(wizard)) { InitializeComponent(); }
        #endregion
    }
}

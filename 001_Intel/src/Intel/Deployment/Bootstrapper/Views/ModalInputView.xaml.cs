using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for ModalInputView.xaml: asks the user to answer an engine error. The
    /// engine's thread waits in GetResult for the answer.
    /// </summary>
    [NoInstallViewName("Modal Input")]
    public partial class ModalInputView : InterruptingView
    {
        // Kept apart from DataContext, which only the UI thread may read.
        private readonly ModalInputViewModel Model;

        public ModalInputView(ErrorEventArgs args) : base(new ModalInputViewModel(args))
        {
            Model = (ModalInputViewModel)ViewModel;
            InitializeComponent();
        }

        public static bool IsRequired(ErrorEventArgs args)
        {
            return ModalInputViewModel.IsRequired(args);
        }

        public Result GetResult()
        {
            return Model.GetResult();
        }
    }
}

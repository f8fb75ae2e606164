/*
 * Builds the wizard's intro page for a setup action, which by default comes from the command
 * settings. The constructor appends the action to the preview name, so "Intro" becomes "Intro
 * (Repair)", and puts the message in the view model before the XAML loads. GetMessage picks the
 * resource text for the action and fills in the bundle's name and version. Install uses the update
 * text when a version is already installed, and any other action gets a null message.
 */
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for IntroView.xaml: tells what setup will do for the action.
    /// </summary>
    [NoInstallViewName("Intro")]
    public partial class IntroView : InteractiveView
    {
        #region Constructors
        public IntroView() : this(CommandSettings.Current.Action) { }
        public IntroView(IIFAction action) : base(new IntroViewModel(null))
        {
            NoInstallViewName += " (" + action + ")";
            ViewModel.Message = GetMessage(action);
            InitializeComponent();
        }
        #endregion

        private static string GetMessage(IIFAction action)
        {
            var bundle = BA.Current.Bundle;

            switch (action)
            {
                case IIFAction.Install:
                    return string.Format((bundle.InstalledVersion != null) ? Resource.IntroView_UpdateMessage : Resource.IntroView_InstallMessage, bundle.Name, bundle.Version);
                case IIFAction.Modify:
                    return string.Format(Resource.IntroView_ModifyMessage, bundle.Name, bundle.Version);
                case IIFAction.Repair:
                    return string.Format(Resource.IntroView_RepairMessage, bundle.Name, bundle.Version);
                case IIFAction.Uninstall:
                    return string.Format(Resource.IntroView_UninstallMessage, bundle.Name, bundle.Version);
                default:
                    return null;
            }
        }
    }
}

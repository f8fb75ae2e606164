/*
 * Code-behind for the public readme page, registered under the no-install view name ReadmePublic,
 * which binds a new ReadmeViewModel before loading its markup.
 */
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
  /// <summary>
  /// Interaction logic for ReadmeViewPublic.xaml
  /// </summary>
  [NoInstallViewName("ReadmePublic")]
  public partial class ReadmeViewPublic : View
  {
    public ReadmeViewPublic(Models.Wizard mainViewModel)
    {
      DataContext = new ReadmeViewModel(mainViewModel);
      InitializeComponent();
    }
  }
}

/*
 * Code-behind for the NDA readme page, registered under the no-install view name ReadmeNda, which
 * binds a new ReadmeViewModel before loading its markup.
 */
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
  /// <summary>
  /// Interaction logic for ReadmeViewNda.xaml
  /// </summary>
  [NoInstallViewName("ReadmeNda")]
  public partial class ReadmeViewNda : View
  {
    public ReadmeViewNda(Models.Wizard mainViewModel)
    {
      DataContext = new ReadmeViewModel(mainViewModel);
      InitializeComponent();
    }
  }
}

/*
 * View model for the intro page; it only sets the banner subtitle.
 */
namespace Intel.Deployment.Bootstrapper.ViewModels
{
  public class IntroViewModel : BaseViewModel
  {
    public IntroViewModel(Models.Wizard mainViewModel): base(mainViewModel)
    {
      BannerSubtitle = Resource.IntroView_BannerSubtitle;
    }
  }
}

namespace Intel.Deployment.Bootstrapper.ViewModels
{
  public class IntroViewModel : BaseViewModel
  {
    public IntroViewModel(MainViewModel mainViewModel): base(mainViewModel)
    {
      BannerSubtitle = Resource.IntroView_BannerSubtitle;
    }
  }
}

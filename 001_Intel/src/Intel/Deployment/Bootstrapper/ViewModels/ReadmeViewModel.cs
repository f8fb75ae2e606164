/*
 * View model shared by both readme pages: it sets the banner subtitle and returns the NDA and
 * public readme texts from resources on each read.
 */
namespace Intel.Deployment.Bootstrapper.ViewModels
{
  public class ReadmeViewModel : BaseViewModel
  {
    public string ReadmeFileContentsNda
    {
      get { return Resource.ReadmeFileContentsNda;}
    }

    public string ReadmeFileContentsPublic
    {
      get { return Resource.ReadmeFileContentsPublic;}
    }

    public ReadmeViewModel(Models.Wizard mainViewModel) : base(mainViewModel)
    {
      BannerSubtitle = Resource.ReadmeView_BannerSubtitle;
    }
  }
}

/*
 * Subclass of ErrorViewModel that adds nothing; its constructor passes the wizard and error code
 * straight to the base.
 */
namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class ErrorViewModelWin10 : ErrorViewModel
    {
        public ErrorViewModelWin10(Models.Wizard mainViewModel, int error) : base(mainViewModel, error)
        {   }
    }
}

/*
 * Inherits FeatureTreeViewModel's filtered, sorted package view, adding only an empty constructor.
 */
namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class ConfirmationViewModel : FeatureTreeViewModel
    {
        public ConfirmationViewModel()
        {

        }

    }
}

/*
 * Sets Message to the resource string for the given identifier, except in design mode.
 */
using Intel.Deployment.Bootstrapper.Models;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class ResourceStringViewModel : BaseViewModel
    {
        /// <summary>
        /// This constructor leaves Message unset.
        /// </summary>
        public ResourceStringViewModel()
        {
        }

        public ResourceStringViewModel( string identifier )
        {
            if ( !IsInDesignMode )
            {
                Message = ResourceStrings.GetString( identifier );
            }
        }
    }
}

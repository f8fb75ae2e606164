/*
 * Builds a two-line message: the bundle's name and version, then the installer's name and version.
 * Each pair is joined by the same resource format string.
 */
using Intel.Deployment.Bootstrapper.Models;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    /// <summary>
    /// The product's name and version, and the installer's version.
    /// </summary>
    public class VersionViewModel : BaseViewModel
    {
        public VersionViewModel(Wizard wizard) : base(wizard)
        {
            if (!IsInDesignMode)
            {
                Message = string.Format(Resource.GenericString_Format_Space_Separated, Bundle.Name, Bundle.Version) + "\n"
                    + string.Format(Resource.GenericString_Format_Space_Separated, Resource.IIFName, Bundle.IIFVersion);
            }
        }
    }
}

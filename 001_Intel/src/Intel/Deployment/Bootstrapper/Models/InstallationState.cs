/*
 * Lists the installation states: initializing, three detection outcomes, applying, applied and
 * failed.
 */
namespace Intel.Deployment.Bootstrapper.Models
{
    public enum InstallationState
    {
        Initializing,
        DetectedAbsent,
        DetectedPresent,
        DetectedNewer,
        Applying,
        Applied,
        Failed
    }
}

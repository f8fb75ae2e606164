// Stand-in for the installer engine API: the event arguments the engine passes to the
// application, with the properties the application reads and writes.
namespace WixToolset.BootstrapperApplicationApi
{
    public class CreateEventArgs(IEngine engine, IBootstrapperCommand command) : EventArgs
    {
        public IEngine Engine { get; } = engine;
        public IBootstrapperCommand Command { get; } = command;
    }

    public class StartupEventArgs : EventArgs
    {
    }

    public class DetectRelatedBundleEventArgs(string version) : EventArgs
    {
        public string Version { get; } = version;
    }

    public class DetectRelatedMsiPackageEventArgs(string packageId, string version) : EventArgs
    {
        public string PackageId { get; } = packageId;
        public string Version { get; } = version;
    }

    public class DetectMsiFeatureEventArgs(string packageId, string featureId, FeatureState state) : EventArgs
    {
        public string PackageId { get; } = packageId;
        public string FeatureId { get; } = featureId;
        public FeatureState State { get; } = state;
    }

    public class DetectPackageCompleteEventArgs(string packageId, PackageState state) : EventArgs
    {
        public string PackageId { get; } = packageId;
        public PackageState State { get; } = state;
    }

    public class DetectCompleteEventArgs(int status) : EventArgs
    {
        public int Status { get; } = status;
    }

    public class PlanBeginEventArgs : EventArgs
    {
    }

    public class PlanMsiFeatureEventArgs(string packageId, string featureId, FeatureState recommendedState) : EventArgs
    {
        public string PackageId { get; } = packageId;
        public string FeatureId { get; } = featureId;
        /// <summary>
        /// Only State is kept here, starting at the recommended value. The engine API's argument
        /// also has a separate read-only RecommendedState and a Cancel flag.
        /// </summary>
        public FeatureState State { get; set; } = recommendedState;
    }

    public class PlanRelatedBundleEventArgs(string bundleId, RequestState recommendedState) : EventArgs
    {
        public string BundleId { get; } = bundleId;
        public RequestState State { get; set; } = recommendedState;
    }

    public class PlanCompleteEventArgs(int status) : EventArgs
    {
        public int Status { get; } = status;
    }

    public class ApplyBeginEventArgs : EventArgs
    {
    }

    public class CacheProgressEventArgs(string packageOrContainerId, int overallPercentage) : EventArgs
    {
        public string PackageOrContainerId { get; } = packageOrContainerId;
        public int OverallPercentage { get; } = overallPercentage;
    }

    public class CacheAcquireProgressEventArgs(string packageOrContainerId, int overallPercentage)
        : CacheProgressEventArgs(packageOrContainerId, overallPercentage)
    {
    }

    public class CachePayloadExtractProgressEventArgs(string packageOrContainerId, int overallPercentage)
        : CacheProgressEventArgs(packageOrContainerId, overallPercentage)
    {
    }

    public class CacheVerifyProgressEventArgs(string packageOrContainerId, int overallPercentage)
        : CacheProgressEventArgs(packageOrContainerId, overallPercentage)
    {
    }

    public class CacheContainerOrPayloadVerifyProgressEventArgs(string packageOrContainerId, int overallPercentage)
        : CacheProgressEventArgs(packageOrContainerId, overallPercentage)
    {
    }

    public class CacheCompleteEventArgs : EventArgs
    {
    }

    public class ExecuteProgressEventArgs(string packageId, int overallPercentage) : EventArgs
    {
        public string PackageId { get; } = packageId;
        public int OverallPercentage { get; } = overallPercentage;
    }

    public class ApplyCompleteEventArgs(int status, ApplyRestart restart) : EventArgs
    {
        public int Status { get; } = status;
        public ApplyRestart Restart { get; } = restart;
    }
}

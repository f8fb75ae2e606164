using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;

namespace Intel.Deployment.Bootstrapper
{
    public interface IWorkAlone
    {
        /// <summary>
        /// Enter a state where only this installer is active.
        /// </summary>
        void EnterConcurrencyLock();

        /// <summary>
        /// Leave the state where only this installer is active.
        /// </summary>
        void LeaveConcurrencyLock();
    }

    public interface INeverCrash
    {
        void EnsureResourcesExist();
    }

    enum ExtractSource
    {
        Unsupported = 0,
        UXPayload,
        ExePackage,
        MsiPackage
    }

    public interface IExtractableBootstrapperApplication : IBootstrapperApplication
    {
        Result OnExtractBegin();
        Result OnExtractProgress(int progressPercentage);
        void OnExtractComplete(int status);
    }
}

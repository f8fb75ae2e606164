using System.Runtime.CompilerServices;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn's managed host creates the bootstrapper application named here.
[assembly: BootstrapperApplication(typeof(Intel.Deployment.Bootstrapper.BA))]
[assembly: InternalsVisibleTo("Intel.Tests")]

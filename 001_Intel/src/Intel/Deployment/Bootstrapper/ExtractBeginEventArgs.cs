using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Extract begin event arguments.
    /// </summary>
    [Serializable]
    public class ExtractBeginEventArgs : ResultEventArgs
    {
        /// <summary>
        /// Creates a new instance of the extract begin event args.
        /// </summary>
        public ExtractBeginEventArgs() { }
    }
}

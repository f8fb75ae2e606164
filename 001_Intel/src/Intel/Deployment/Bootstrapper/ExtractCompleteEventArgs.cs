using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Linq;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Extract complete event arguments.
    /// </summary>
    [Serializable]
    public class ExtractCompleteEventArgs : StatusEventArgs
    {
        /// <summary>
        /// Creates a new instance of the extract complete event arguments.
        /// </summary>
        /// <param name="status">Status code from the Engine.</param>
        public ExtractCompleteEventArgs(int status) : base(status) { }
    }
}

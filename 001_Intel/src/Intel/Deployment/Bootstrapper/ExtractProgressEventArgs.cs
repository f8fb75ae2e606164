/*
 * Event arguments that carry an extraction's progress as an integer percentage, set once in the
 * constructor and read-only to other code.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Progress of an extraction.
    /// </summary>
    [Serializable]
    public class ExtractProgressEventArgs : ResultEventArgs
    {
        public ExtractProgressEventArgs(int progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }

        public int ProgressPercentage { get; private set; }
    }
}

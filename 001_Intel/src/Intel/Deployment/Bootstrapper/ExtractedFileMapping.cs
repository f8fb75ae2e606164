using System.IO;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Provides information about a file system copy operation.
    /// </summary>
    internal class ExtractedFileMapping
    {
        /// <summary>
        /// Gets or sets the source of the file to be copied.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the destination of the file to be copied. No effect if the source file is not set.
        /// </summary>
        public string Destination { get; set; }

        /// <summary>
        /// Performs the copy operation. The specified destination directory tree is created if it doesn't exist.
        /// </summary>
        public void Copy()
        {
            var destinationDirectory = Path.GetDirectoryName(Destination);
            if (!Directory.Exists(destinationDirectory))
            {
                Directory.CreateDirectory(destinationDirectory);
            }

            Log.WriteLine("Copying. Intermediate file: '{0}' Mapped destination: '{1}'", Source, Destination);
            File.Copy(Source, Destination, true);
        }
    }
}

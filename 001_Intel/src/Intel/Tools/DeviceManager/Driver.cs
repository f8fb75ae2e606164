/*
 * A driver package named by its INF file, and the copy of that INF the system holds in its
 * driver store (the newest one, by DriverVer), if any.
 */
using System;
using System.IO;
using System.Linq;

namespace Intel.Tools.DeviceManager
{
    public class Driver
    {
        public Driver(string infPath)
        {
            InfPath = Path.GetFullPath(infPath);
            using (var inf = new InfFile(InfPath))
            {
                Version = inf.Version;
            }
        }

        public string InfPath { get; private set; }

        public DriverVer Version { get; private set; }

        /// <summary>
        /// The driver store's copy of this INF with the highest version; null when there is none.
        /// </summary>
        public Driver InstalledDriver
        {
            get
            {
                var repository = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "DriverStore", "FileRepository");
                var infName = Path.GetFileName(InfPath);

                if (!Directory.Exists(repository))
                {
                    return null;
                }

                return Directory.GetDirectories(repository, infName + "_*")
                    .Select(folder => Path.Combine(folder, infName))
                    .Where(File.Exists)
                    .Select(path => new Driver(path))
                    .Where(driver => driver.Version != null && driver.Version.Version != null)
                    .OrderByDescending(driver => driver.Version.Version)
                    .FirstOrDefault();
            }
        }
    }
}

/*
 * The Windows 10 builds (release ids such as 1909) that the bundle supports, from its indexed
 * list variable IIF_SupportedWin10Build, and the build of the running system, from the registry.
 * isNotIndexWin10Build tells that the running build is newer than every supported one.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Intel.Deployment.Bootstrapper.Models
{
    public class PlatformCompatibility
    {
        private const string SupportedWin10BuildVariable = "IIF_SupportedWin10Build";

        public PlatformCompatibility()
        {
            supportedWin10Build = BA.Current.Bundle.GetStringIndexedList(SupportedWin10BuildVariable);

            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                TargetWin10Build = (key != null) ? key.GetValue("ReleaseId") as string : null;
            }

            int target;
            if (int.TryParse(TargetWin10Build, out target))
            {
                isNotIndexWin10Build = supportedWin10Build.All(build => { int supported; return int.TryParse(build, out supported) && supported < target; });
            }
        }

        public List<string> supportedWin10Build { get; private set; }

        public string TargetWin10Build { get; private set; }

        public bool isNotIndexWin10Build { get; private set; }
    }
}

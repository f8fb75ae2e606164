/*
 * Prepares the text shown on a Windows 10 compatibility finish page. The constructor sets the
 * error banner subtitle, then InitOSString reads one PlatformCompatibility instance to fill a
 * comma-separated list of supported Windows 10 builds, the current build label and
 * isOverIndexBuild, which the view reads to decide what to show.
 */
using System.Linq;
using Intel.Deployment.Bootstrapper.Models;
using System.Text;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    class Win10ViewModel : FinishViewModel
    {
        public Win10ViewModel(Wizard mainViewModel,int error)
            : base(mainViewModel, BA.Current.CommandSettings.Action)
        {
            this.BannerSubtitle = Resource.ErrorView_BannerSubtitle;
            this.InitOSString();
        }
        public bool isOverIndexBuild { get; private set; }
        public string Win10SupportOS { get; private set; }
        public string CurrentOS { get; private set; }
        private void InitOSString()
        {
            var platformCompatibility = new PlatformCompatibility();
            StringBuilder sb = new StringBuilder();
            sb.Append("Windows 10");
            foreach (string build in platformCompatibility.supportedWin10Build)
            {
                Intel.Log.WriteLine("support win10: {0}",build);
                sb.Append(" ").Append(build).Append(",");
            }
            this.Win10SupportOS = sb.ToString();
            // Removes the comma appended after the last build; for example, builds 1809 and 1903
            // give "Windows 10 1809, 1903".
            this.Win10SupportOS = this.Win10SupportOS.Substring(0, this.Win10SupportOS.Length - 1);
            this.CurrentOS = "Windows 10 " + platformCompatibility.TargetWin10Build;
            if (platformCompatibility.isNotIndexWin10Build)
            {
                this.isOverIndexBuild = true;
            }
        }

    }
}

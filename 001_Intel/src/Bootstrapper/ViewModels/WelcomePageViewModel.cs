/*
 * Backs the welcome page, whose install or maintenance mode is fixed when it is built. Install
 * mode shows the welcome subtitle and otherwise the earlier-installed text, both formatted with
 * AppInfo.Brand. Choose stores the user's pick in shared App state.
 */
using System.Windows.Media;
using Bootstrapper.Models;

namespace Bootstrapper.ViewModels;

internal class WelcomePageViewModel(bool isInstall) : ViewModelBase
{
    public bool IsInstall { get; } = isInstall;
    public bool IsMaintenance => !IsInstall;

    public string Title => AppInfo.Name;
    public string Subtitle => string.Format(IsInstall ? Resources.Resources.IDS_WELCOME_SUBTITLE : Resources.Resources.IDS_EARLIER_INSTALLED, AppInfo.Brand);
    public ImageSource Logo => Conversion.BytesToImage(Resources.Resources.IMG_BOOTSTRAPPER);
    public string TotalSize => Resources.Resources.IDS_TOTAL + " " + AppInfo.GetTotalSizeString();
    public string TotalSizeTooltip => Resources.Resources.IDS_TOTALSIZE_TOOLTIP;

    public string InstallText => Resources.Resources.IDS_INSTALL_NOW;
    public string CustomizeText => Resources.Resources.IDS_CUSTOMIZE;
    public string ModifyText => Resources.Resources.IDS_MODIFY;
    public string RepairText => Resources.Resources.IDS_REPAIR;
    public string UninstallText => Resources.Resources.IDS_UNINSTALL;

    /// <summary>
    /// MainWindowViewModel.Step later reads IsCustomize and Target to decide whether it passes over
    /// the customize page.
    /// </summary>
    public void Choose(InstallTarget target, bool customize)
    {
        App.Target = target;
        App.IsCustomize = customize;
    }
}

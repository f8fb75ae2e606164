/*
 * Picks the closing page's title and message from the run's outcome. A downgrade, a failed brand
 * check or a nonzero exit code counts as failure; otherwise the chosen target selects a success
 * text. The view calls Refresh so that these values are read again once the page is shown.
 */
using Bootstrapper.Models;

namespace Bootstrapper.ViewModels;

internal class FinalPageViewModel : ViewModelBase
{
    // A downgrade or another brand is refused before anything is planned.
    private static bool Failed => App.State == AppState.Downgrade || !CustomActions.CheckBrandPass || App.ExitCode != 0;

    public string Title => Failed ? Resources.Resources.IDS_COMPLETE_FAILED_TITLE : App.Target switch
    {
        InstallTarget.Uninstall => Resources.Resources.IDS_COMPLETE_UNINSTALLSUCCESS_TITLE,
        InstallTarget.Repair => Resources.Resources.IDS_COMPLETE_REPAIRSUCCESS_TITLE,
        InstallTarget.Modify => Resources.Resources.IDS_COMPLETE_MODIFYSUCCESS_TITLE,
        _ => Resources.Resources.IDS_COMPLETE_INSTALLSUCCESS_TITLE
    };

    /// <summary>
    /// The chosen text is a format string whose first placeholder receives AppInfo.Brand.
    /// </summary>
    public string Message => string.Format(GetMessage(), AppInfo.Brand);
    public bool RestartRequired => App.RestartRequired;
    public string RestartText => Resources.Resources.IDS_PROGRESS_REBOOTHINT;
    public string CloseText => Resources.Resources.IDS_CLOSE;

    /// <summary>
    /// The checks run in order, so a downgrade reports the newer install even if the brand check
    /// also fails. The generic failure text is reached only when the brand passed and the exit code
    /// is nonzero.
    /// </summary>
    private static string GetMessage()
    {
        if (App.State == AppState.Downgrade)
            return Resources.Resources.IDS_NEWER_INSTALLED;
        if (!CustomActions.CheckBrandPass)
            return Resources.Resources.IDS_ANOTHER_BRAND_INSTALLED;
        if (Failed)
            return Resources.Resources.IDS_COMPLETE_FAILED_CONTENT;
        return App.Target switch
        {
            InstallTarget.Uninstall => Resources.Resources.IDS_COMPLETE_UNINSTALLSUCCESS_CONTENT,
            InstallTarget.Repair => Resources.Resources.IDS_COMPLETE_REPAIRSUCCESS_CONTENT,
            InstallTarget.Modify => Resources.Resources.IDS_COMPLETE_MODIFYSUCCESS_CONTENT,
            _ => Resources.Resources.IDS_COMPLETE_INSTALLSUCCESS_CONTENT
        };
    }

    /// <summary>
    /// The page is made before the run ends, so it reads the outcome again when it is shown.
    /// </summary>
    public void Refresh()
    {
        // An empty property name tells WPF bindings that every property of this object has
        // changed.
        OnPropertyChanged(string.Empty);
    }
}

/*
 * Backs the customize page. The feature list pairs each feature with its formatted size. The total
 * size, install path and language choice all read from or write to the shared AppInfo state. The
 * total is raised again whenever a feature is clicked.
 */
using Bootstrapper.Models;

namespace Bootstrapper.ViewModels;

internal class CustomizePageViewModel : ViewModelBase
{
    public string Title => string.Format(Resources.Resources.IDS_CUSTOMIZE_TITLE, AppInfo.Name);
    /// <summary>
    /// Each read builds new anonymous wrappers, so a binding that asks again gets fresh objects
    /// rather than the same ones.
    /// </summary>
    public IEnumerable<object> Features => AppInfo.Features.Select(feature => new { Feature = feature, Size = Conversion.LongSizeToString(feature.Size) });
    public string TotalSize => Resources.Resources.IDS_TOTAL + " " + AppInfo.GetTotalSizeString();
    public string TotalSizeTooltip => Resources.Resources.IDS_TOTALSIZE_TOOLTIP;

    public string LocationText => Resources.Resources.IDS_LOCATION;
    // The install path is a choice of a new install only.
    public bool IsInstall => App.Target != InstallTarget.Modify;
    public string InstallPath
    {
        get => AppInfo.InstallPath;
        set => AppInfo.InstallPath = value;
    }

    public List<string> LanguageNames => AppInfo.LanguageDisplayList;
    public int LanguageIndex
    {
        get => AppInfo.LanguageIndex;
        set
        {
            // The list is replaced when the culture changes, which clears the selection for a moment.
            if (value < 0)
                return;
            AppInfo.LanguageIndex = value;
            Languages.UpdateCulture();
        }
    }

    public string NextText => Resources.Resources.IDS_NEXT;
    public string BackText => Resources.Resources.IDS_BACK;

    /// <summary>
    /// Only TotalSize is raised again here; the Features list is not reread when a feature changes.
    /// </summary>
    public void FeaturesChanged()
    {
        OnPropertyChanged(nameof(TotalSize));
    }
}

using Bootstrapper.Models;
using WixToolset.BootstrapperApplicationApi;

namespace Bootstrapper.ViewModels;

internal class ProgressPageViewModel : ViewModelBase
{
    public event EventHandler? Next;

    public string Header => Resources.Resources.IDS_PROGRESS_HEADER;
    public string Message { get; private set; } = string.Empty;
    public int Percent { get; private set; }

    /// <summary>
    /// Interactive runs plan when this page is shown, for the target the user chose.
    /// </summary>
    public void Start()
    {
        App.ApplyParameters();
        App.Engine!.Plan(App.Target switch
        {
            InstallTarget.Uninstall => LaunchAction.Uninstall,
            InstallTarget.Repair => LaunchAction.Repair,
            InstallTarget.Modify => LaunchAction.Modify,
            _ => LaunchAction.Install
        });
    }

    public void UpdateProgress(object? sender, EventArgs e)
    {
        Message = Progress.Message;
        // Caching and executing each fill half of the bar.
        Percent = (Progress.CacheStagePercent + Progress.ApplyStagePercent) / 2;
        OnPropertyChanged(nameof(Message));
        OnPropertyChanged(nameof(Percent));
    }

    public void Complete(object? sender, EventArgs e)
    {
        Next?.Invoke(this, EventArgs.Empty);
    }
}

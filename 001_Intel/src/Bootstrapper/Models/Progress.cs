/*
 * Static relay between installer progress and the UI. Callers set the shared Message or stage
 * percents, then raise events whose sender and arguments are null, so handlers must read these
 * fields themselves. Only UpdateMessage raises an update; assigning a percent raises nothing.
 */
using System.Windows;

namespace Bootstrapper.Models;

internal static class Progress
{
    public static event EventHandler NotifyDetectComplete;
    public static event EventHandler NotifyProgressUpdate;
    public static event EventHandler NotifyProgressComplete;

    public static int CacheStagePercent = 0;
    public static int ApplyStagePercent = 0;
    public static string Message = string.Empty;

    public static void DetectComplete()
    {
        NotifyDetectComplete?.Invoke(null, null);
    }

    public static void UpdateMessage(string message)
    {
        Message = message;
        NotifyProgressUpdate?.Invoke(null, null);
    }

    public static void Complete()
    {
        NotifyProgressComplete?.Invoke(null, null);
    }
}

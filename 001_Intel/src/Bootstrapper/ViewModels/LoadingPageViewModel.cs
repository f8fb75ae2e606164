/*
 * Backs the loading page with a message and a spinner image, and turns a detect-complete
 * notification into its own Ready event.
 */
using System.Windows.Media;
using Bootstrapper.Models;

namespace Bootstrapper.ViewModels;

internal class LoadingPageViewModel : ViewModelBase
{
    public event EventHandler? Ready;

    public string Message => Resources.Resources.IDS_PREPARING_SETUP;
    public ImageSource Spinner => Conversion.BytesToImage(Resources.Resources.IMG_SPINNER);

    public void DetectComplete(object? sender, EventArgs e)
    {
        Ready?.Invoke(this, EventArgs.Empty);
    }
}

/*
 * Drives the main window's page sequence. It asks Pages to bind the loading page, fills
 * DisplayPages once detection completes, and moves a page index forward or back on page events,
 * running each change on the main dispatcher. CurrentPage is null while the index lies past the
 * list.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using Bootstrapper.Models;
using Bootstrapper.Views;

namespace Bootstrapper.ViewModels;

internal class MainWindowViewModel : ViewModelBase
{
    private readonly Pages _pages = new();
    private int _pageIndex;

    public ObservableCollection<UserControl> DisplayPages { get; } = [];
    public UserControl? CurrentPage => _pageIndex < DisplayPages.Count ? DisplayPages[_pageIndex] : null;
    public string Title => AppInfo.Name;
    public string FontFamily => Resources.Resources.IDS_GLOBALFONTFAMILY;
    public ImageSource Header => Conversion.BytesToImage(Resources.Resources.IMG_HEADER);

    public MainWindowViewModel()
    {
        _pages.BindLoadingPage(this);
    }

    public void DetectComplete(object? sender, EventArgs e)
    {
        App.MainDispatcher!.Invoke(() =>
        {
            _pages.BindPages(this);
            ShowPage(0);
        });
    }

    public void PageNext(object? sender, EventArgs e)
    {
        App.MainDispatcher!.Invoke(() => ShowPage(Step(1)));
    }

    public void PageBack(object? sender, EventArgs e)
    {
        App.MainDispatcher!.Invoke(() => ShowPage(Step(-1)));
    }

    /// <summary>
    /// The customize page is passed over unless the user chose to customize or to modify.
    /// </summary>
    private int Step(int direction)
    {
        // Example: at index 0 moving forward, if index 1 is the customize page and the user
        // neither customized nor chose modify, the step lands on 2.
        var index = _pageIndex + direction;
        if (index >= 0 && index < DisplayPages.Count && DisplayPages[index] is CustomizePageView
            && !App.IsCustomize && App.Target != InstallTarget.Modify)
            index += direction;
        return index;
    }

    private void ShowPage(int index)
    {
        // A target out of range, such as Back on the first page or Next on the last, leaves the
        // current page as it is.
        if (index < 0 || index >= DisplayPages.Count)
            return;
        _pageIndex = index;
        OnPropertyChanged(nameof(CurrentPage));
    }
}

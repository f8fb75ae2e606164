/*
 * Builds the installer's WPF window and fills its DisplayPages list with view and view-model pairs
 * wired to navigation and progress events. Show stores the current thread's dispatcher in
 * App.MainDispatcher and blocks in its message loop until Close shuts that dispatcher down, so
 * Close depends on Show having run. TryLaunchMainWindow creates the window. BindLoadingPage shows
 * a loading page until detection finishes, and BindPages then replaces it with a page sequence
 * chosen from App.State and the brand check. Page binding is skipped when App.IsUiInteractive is
 * false.
 */
using System.Windows.Interop;
using Bootstrapper.ViewModels;
using Bootstrapper.Views;
using WixToolset.BootstrapperApplicationApi;

namespace Bootstrapper.Models;

internal class Pages
{
    public static void Show()
    {
        App.MainDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        System.Windows.Threading.Dispatcher.Run();
    }

    public static void Close()
    {
        App.MainDispatcher.InvokeShutdown();
    }

    public bool TryLaunchMainWindow()
    {
        var launchResult = true;
        try
        {
            var mainWindowView = new MainWindowView();

            var windowViewModel = new MainWindowViewModel();
            mainWindowView.DataContext = windowViewModel;

            // EnsureHandle creates the native window handle without showing the window, so
            // App.WindowHandle is set even in a non-interactive run.
            App.WindowHandle = new WindowInteropHelper(mainWindowView).EnsureHandle();
            if (App.IsUiInteractive)
                mainWindowView.Show();
        }
        catch (Exception ex)
        {
            // There is a known issue that the ARM64 machine cannot launch WPF UI
            // Now we simply return without UI
            // https://github.com/dotnet/runtime/issues/85886
            App.ExitCode = ex.HResult;
            // Any failure leaves the run without a UI: the exception's HResult becomes
            // App.ExitCode and false is returned.
            launchResult = false;

            App.Log(LogLevel.Error, "Exception when launch UI.");
            App.Log(LogLevel.Error, ex.Message);
        }

        return launchResult;
    }

    public void BindLoadingPage(MainWindowViewModel mainWindow)
    {
        if (App.IsUiInteractive)
        {
            // Clears the list first so that the loading page is its only entry.
            mainWindow.DisplayPages.Clear();
            AddLoadingPage(mainWindow);
        }
    }

    public void BindPages(MainWindowViewModel mainWindow)
    {
        if (App.IsUiInteractive)
        {
            mainWindow.DisplayPages.Clear();
            // Checks run in this order: an installed product gets maintenance pages, a downgrade
            // or a failed CustomActions.CheckBrandPass gets only the final page, and anything else
            // gets the full install sequence.
            if (App.State == AppState.Installed)
            {
                BindMaintainPages(mainWindow);
                return;
            }

            if (App.State == AppState.Downgrade || !CustomActions.CheckBrandPass)
            {
                BindMessagePages(mainWindow);
                return;
            }

            BindInstallPages(mainWindow);
        }
    }

    private void BindInstallPages(MainWindowViewModel mainWindow)
    {
        // The order of these calls sets the page order in DisplayPages. Only the install sequence
        // includes the EULA page, and the welcome page is told whether this is an install.
        AddWelcomePage(mainWindow, true);
        AddCustomizePage(mainWindow);
        AddEulaPage(mainWindow);
        AddProgressPage(mainWindow);
        AddFinalPage(mainWindow);
    }

    private void BindMaintainPages(MainWindowViewModel mainWindow)
    {
        AddWelcomePage(mainWindow, false);
        AddCustomizePage(mainWindow);
        AddProgressPage(mainWindow);
        AddFinalPage(mainWindow);
    }

    private void BindMessagePages(MainWindowViewModel mainWindow)
    {
        // Shows a single page with no Next or Back wiring.
        AddFinalPage(mainWindow);
    }

    private void AddLoadingPage(MainWindowViewModel mainWindow)
    {
        var loadingPage = new LoadingPageView();
        var loadingPageViewModel = new LoadingPageViewModel();
        loadingPage.DataContext = loadingPageViewModel;

        // Chains detection to the window: Progress.DetectComplete reaches this view model, and its
        // Ready event calls the window's DetectComplete. Because Progress events are static, the
        // view model stays subscribed after DisplayPages is cleared.
        Progress.NotifyDetectComplete += loadingPageViewModel.DetectComplete;
        loadingPageViewModel.Ready += mainWindow.DetectComplete;

        mainWindow.DisplayPages.Add(loadingPage);
    }

    private void AddWelcomePage(MainWindowViewModel mainWindow, bool isInstall)
    {
        var welcomePage = new WelcomePageView();
        var welcomePageViewModel = new WelcomePageViewModel(isInstall);
        welcomePage.DataContext = welcomePageViewModel;

        // Navigation here is raised by the view, whereas the progress page raises Next from its
        // view model.
        welcomePage.Next += mainWindow.PageNext;

        mainWindow.DisplayPages.Add(welcomePage);
    }

    private void AddCustomizePage(MainWindowViewModel mainWindow)
    {
        var customizePage = new CustomizePageView();
        var customizePageViewModel = new CustomizePageViewModel();
        customizePage.DataContext = customizePageViewModel;

        customizePage.Next += mainWindow.PageNext;
        customizePage.Back += mainWindow.PageBack;

        mainWindow.DisplayPages.Add(customizePage);
    }

    private void AddEulaPage(MainWindowViewModel mainWindow)
    {
        var eulaPage = new EulaPageView();
        var eulaPageViewModel = new EulaPageViewModel();
        eulaPage.DataContext = eulaPageViewModel;

        eulaPage.Next += mainWindow.PageNext;
        eulaPage.Back += mainWindow.PageBack;

        mainWindow.DisplayPages.Add(eulaPage);
    }

    private void AddProgressPage(MainWindowViewModel mainWindow)
    {
        var progressPage = new ProgressPageView();
        var progressPageViewModel = new ProgressPageViewModel();
        progressPage.DataContext = progressPageViewModel;

        // Subscribes to the static Progress events, so any caller of Progress.UpdateMessage or
        // Progress.Complete reaches this page.
        Progress.NotifyProgressUpdate += progressPageViewModel.UpdateProgress;
        Progress.NotifyProgressComplete += progressPageViewModel.Complete;
        progressPageViewModel.Next += mainWindow.PageNext;

        mainWindow.DisplayPages.Add(progressPage);
    }

    private void AddFinalPage(MainWindowViewModel mainWindow)
    {
        var finalPage = new FinalPageView();
        var finalPageViewModel = new FinalPageViewModel();
        finalPage.DataContext = finalPageViewModel;

        // Every sequence adds this page last, and it gets no navigation handlers.
        mainWindow.DisplayPages.Add(finalPage);
    }
}

/*
 * Code-behind of the welcome page. Each of the five click handlers maps to a target and a
 * customize flag, stores them through the view model, and then raises Next.
 */
using System.Windows;
using System.Windows.Controls;
using Bootstrapper.Models;
using Bootstrapper.ViewModels;

namespace Bootstrapper.Views;

public partial class WelcomePageView : UserControl
{
    public event EventHandler? Next;

    public WelcomePageView()
    {
        InitializeComponent();
    }

    private void Install_Click(object sender, RoutedEventArgs e) => Choose(InstallTarget.Install, false);
    private void Customize_Click(object sender, RoutedEventArgs e) => Choose(InstallTarget.Install, true);
    private void Modify_Click(object sender, RoutedEventArgs e) => Choose(InstallTarget.Modify, false);
    private void Repair_Click(object sender, RoutedEventArgs e) => Choose(InstallTarget.Repair, false);
    private void Uninstall_Click(object sender, RoutedEventArgs e) => Choose(InstallTarget.Uninstall, false);

    /// <summary>
    /// The choice is stored before Next is raised, so handlers of Next already see the new
    /// App.Target and App.IsCustomize.
    /// </summary>
    private void Choose(InstallTarget target, bool customize)
    {
        ((WelcomePageViewModel)DataContext).Choose(target, customize);
        Next?.Invoke(this, EventArgs.Empty);
    }
}

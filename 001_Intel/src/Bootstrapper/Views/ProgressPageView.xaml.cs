/*
 * Code-behind of the progress page. Each Loaded event calls Start on its view model, which plans
 * the run.
 */
using System.Windows;
using System.Windows.Controls;
using Bootstrapper.ViewModels;

namespace Bootstrapper.Views;

public partial class ProgressPageView : UserControl
{
    public ProgressPageView()
    {
        InitializeComponent();
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        ((ProgressPageViewModel)DataContext).Start();
    }
}

/*
 * Code-behind of the customize page. It raises its two button clicks as Next and Back events, and
 * a feature click asks the view model to raise the total size again.
 */
using System.Windows;
using System.Windows.Controls;
using Bootstrapper.ViewModels;

namespace Bootstrapper.Views;

public partial class CustomizePageView : UserControl
{
    public event EventHandler? Next;
    public event EventHandler? Back;

    public CustomizePageView()
    {
        InitializeComponent();
    }

    private void Feature_Click(object sender, RoutedEventArgs e)
    {
        ((CustomizePageViewModel)DataContext).FeaturesChanged();
    }

    private void Next_Click(object sender, RoutedEventArgs e)
    {
        Next?.Invoke(this, EventArgs.Empty);
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        Back?.Invoke(this, EventArgs.Empty);
    }
}

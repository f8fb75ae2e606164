/*
 * Code-behind of the closing page. On load it makes its view model read the outcome again, and its
 * close button calls Pages.Close.
 */
using System.Windows;
using System.Windows.Controls;
using Bootstrapper.Models;
using Bootstrapper.ViewModels;

namespace Bootstrapper.Views;

public partial class FinalPageView : UserControl
{
    public FinalPageView()
    {
        InitializeComponent();
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        ((FinalPageViewModel)DataContext).Refresh();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Pages.Close();
    }
}

/*
 * Main window code-behind; however the window is closed, the Closed handler calls Pages.Close.
 */
using System.Windows;
using Bootstrapper.Models;

namespace Bootstrapper.Views;

public partial class MainWindowView : Window
{
    public MainWindowView()
    {
        InitializeComponent();
    }

    private void Window_Closed(object? sender, EventArgs e)
    {
        Pages.Close();
    }
}

/*
 * Code-behind of the loading page, with no logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace Bootstrapper.Views;

public partial class LoadingPageView : UserControl
{
    public LoadingPageView()
    {
        InitializeComponent();
    }
}

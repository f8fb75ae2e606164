/*
 * Code-behind of the license page. It only relays its two button clicks as Next and Back events;
 * nothing here records acceptance.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bootstrapper.Views;

public partial class EulaPageView : UserControl
{
    public event EventHandler? Next;
    public event EventHandler? Back;

    public EulaPageView()
    {
        InitializeComponent();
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

using System;
using System.Windows;
using Intel.Deployment.Bootstrapper.Models;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// The main window: shows the wizard's current view, its banner subtitle and the Back, Next,
    /// Cancel and Close buttons of the view's model. Closing it ends the dispatcher that BA runs.
    /// </summary>
    public partial class MainView : Window
    {
        public MainView(Wizard wizard)
        {
            DataContext = wizard;
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Dispatcher.InvokeShutdown();
        }
    }
}

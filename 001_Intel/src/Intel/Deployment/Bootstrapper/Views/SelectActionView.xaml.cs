/*
 * Presents the modify, repair or uninstall choice as an InterruptingView. Each constructor creates
 * a SelectActionViewModel from the same optional wizard and callback and hands it to the base
 * class. The three enabled flags forward to that view model, so callers can toggle choices through
 * the view alone.
 */
using Intel.Deployment.Bootstrapper.ViewModels;
using System;
using System.Windows;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for SelectActionView.xaml
    /// </summary>
    [NoInstallViewName("Select Action")]
    public partial class SelectActionView : InterruptingView
    {
        #region Constructors
        public SelectActionView() : base(new SelectActionViewModel()) { InitializeComponent(); }
        public SelectActionView(Models.Wizard wizard) : base(new SelectActionViewModel(wizard)) { InitializeComponent(); }
        public SelectActionView(Action<IIFAction> actionSelected) : base(new SelectActionViewModel(actionSelected)) { InitializeComponent(); }
        public SelectActionView(Models.Wizard wizard, Action<IIFAction> actionSelected) : base(new SelectActionViewModel(wizard, actionSelected)) { InitializeComponent(); }
        #endregion

        #region Client Interface
        /// <summary>
        /// These accessors rely on ViewModel still being the SelectActionViewModel given to the
        /// base constructor. With any other type the as cast yields null, and the property access
        /// throws.
        /// </summary>
        public bool IsModifyEnabled
        {
            get { return (ViewModel as SelectActionViewModel).IsModifyEnabled; }
            set { (ViewModel as SelectActionViewModel).IsModifyEnabled = value; }
        }
        public bool IsRepairEnabled
        {
            get { return (ViewModel as SelectActionViewModel).IsRepairEnabled; }
            set { (ViewModel as SelectActionViewModel).IsRepairEnabled = value; }
        }
        public bool IsUninstallEnabled
        {
            get { return (ViewModel as SelectActionViewModel).IsUninstallEnabled; }
            set { (ViewModel as SelectActionViewModel).IsUninstallEnabled = value; }
        }
        #endregion
    }
}

/*
 * Hosts the feature tree screen as an InteractiveView. Each constructor builds a
 * FeatureTreeViewModel from whichever wizard and package dictionary it receives, passes it to the
 * base class, then loads the XAML through InitializeComponent.
 */
using System;
using Intel.Deployment.Bootstrapper.Models;
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// Interaction logic for FeatureTreeView.xaml
    /// </summary>
    [NoInstallViewName("Feature Tree")]
    public partial class FeatureTreeView : InteractiveView
    {
        #region Constructors
        public FeatureTreeView() : base(new FeatureTreeViewModel()) { InitializeComponent(); }
        public FeatureTreeView(ObservableDictionary<String, Package> packages) : base(new FeatureTreeViewModel(packages)) { InitializeComponent(); }
        public FeatureTreeView(Wizard wizard, ObservableDictionary<String, Package> packages) : base(new FeatureTreeViewModel(wizard, packages)) { InitializeComponent(); }
        #endregion
    }
}

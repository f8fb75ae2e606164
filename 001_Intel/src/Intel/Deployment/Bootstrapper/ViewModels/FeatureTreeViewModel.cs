/*
 * Presents a keyed set of packages as a WPF collection view that hides packages not marked for
 * display and orders the rest by UISequence, lowest first. Every constructor sends its packages
 * through CreateCollectionView, so the filter and sort are the same whatever the source. The
 * parameterless constructor uses sample packages in design mode and the current bundle's packages
 * otherwise. Because the view wraps the dictionary itself, its items are key-value pairs, not
 * packages.
 */
using System.ComponentModel;
using System.Windows.Data;
using Intel.Deployment.Bootstrapper.Models;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class FeatureTreeViewModel : BaseViewModel
    {
        #region Constructors

        public FeatureTreeViewModel()
        {
            if(IsInDesignMode)
            {
                // Designer preview uses four sample packages, the first with one local and one
                // absent feature.
                Packages = CreateCollectionView(CreateSampleData());
            }
            else
            {
                Packages = CreateCollectionView(BA.Current.Bundle.Packages);
            }
        }

        public FeatureTreeViewModel(ObservableDictionary<string, Package> packages)
        {
            Packages = CreateCollectionView(packages);
        }

        /// <summary>
        /// Same as the one-argument form, but the wizard goes to the base constructor.
        /// </summary>
        public FeatureTreeViewModel(Wizard wizard, ObservableDictionary<string, Package> packages)
            : base(wizard)
        {
            Packages = CreateCollectionView(packages);
        }

        #endregion

        #region Properties

        public ICollectionView Packages { get; set; }

        #endregion

        #region Utilities

        private ObservableDictionary<string, Package> CreateSampleData()
        {
            Package package = new Package("Package 1")
                {
                DisplayName = "Display Name 1",
                UISequence = 1
                };
            package.Features["Feature 1"] = new Feature("Feature 1", Microsoft.Tools.WindowsInstallerXml.Bootstrapper.FeatureState.Local, package);
            package.Features["Feature 2"] = new Feature("Feature 2", Microsoft.Tools.WindowsInstallerXml.Bootstrapper.FeatureState.Absent, package);

            return new ObservableDictionary<string, Package>
            {
                { "Package 1", package },
                { "Package 2", new Package("Package 2") { DisplayName = "Display Name 2", UISequence = 2 } },
                { "Package 3", new Package("Package 3") { DisplayName = "Display Name 3", UISequence = 3 } },
                { "Package 4", new Package("Package 4") { DisplayName = "Display Name 4", UISequence = 4 } }
            };
        }

        private ICollectionView CreateCollectionView(ObservableDictionary<string, Package> packages)
        {
            // The default view is shared by every binding to this same collection, so this filter
            // and sort reach all of them.
            ICollectionView view = CollectionViewSource.GetDefaultView(packages);
            view.Filter = IsPackageVisible;

            // The path goes through Value because each item is a pair, so sequences 3, 1, 2
            // display as 1, 2, 3.
            view.SortDescriptions.Add(new SortDescription("Value.UISequence", ListSortDirection.Ascending));

            return view;
        }

        private static bool IsPackageVisible(object obj)
        {
            // makes sure the key-value-pair contains a value and the value is set to display, therefore it is the same
            // and we can ignore the key (only selected packages are added).
            if(obj is System.Collections.Generic.KeyValuePair<string, Package>)
            {
                Package package = ((System.Collections.Generic.KeyValuePair<string, Package>)obj).Value;
                return package != null && package.DisplayInUI;
            }

            // Any item that is not a string-to-Package pair is hidden.
            return false;
        }

        #endregion
    }
}

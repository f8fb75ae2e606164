/*
 * A package of the bundle's chain and the MSI features in it, as detected and planned. The
 * bundle variable IIFCommonUI_FeatureTree_<package>[_<feature>] ("display name;UI sequence")
 * shows the item in the feature tree.
 */
using System.ComponentModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Shared state of a package or a feature: its identity, its feature-tree display data and its
    /// requested state. Changes to BARequested and CompletedSuccessfully are raised for bindings.
    /// </summary>
    public abstract class PlannedItem<TState> : INotifyPropertyChanged
    {
        private TState _BARequested;
        private bool _CompletedSuccessfully;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; protected set; }
        public string DisplayName { get; set; }
        public int UISequence { get; set; }
        public bool DisplayInUI { get; set; }

        /// <summary>The state the engine planned by default.</summary>
        public TState DefaultRequested { get; set; }

        /// <summary>True when BARequested was chosen before planning and overrides the engine's plan.</summary>
        public bool BARequestedIsPreplanned { get; set; }

        /// <summary>The state the application requests.</summary>
        public TState BARequested
        {
            get { return _BARequested; }
            // The event fires on every set, even when the value does not change.
            set { _BARequested = value; OnPropertyChanged("BARequested"); }
        }

        public bool CompletedSuccessfully
        {
            get { return _CompletedSuccessfully; }
            set { _CompletedSuccessfully = value; OnPropertyChanged("CompletedSuccessfully"); }
        }

        /// <summary>
        /// A null info leaves DisplayInUI unset (false in a new item) and the name set to the Id.
        /// Otherwise the item is shown. A blank first part keeps the Id as the name, and a missing
        /// or non-numeric second part keeps UISequence as it was. For example, ["  Tools ", "20"]
        /// gives DisplayName "Tools" and UISequence 20.
        /// </summary>
        protected void ReadFeatureTreeInfo(string[] info)
        {
            DisplayName = Id;
            if (info != null)
            {
                DisplayInUI = true;
                if (info.Length > 0 && !string.IsNullOrWhiteSpace(info[0]))
                {
                    DisplayName = info[0].Trim();
                }
                int sequence;
                if (info.Length > 1 && int.TryParse(info[1], out sequence))
                {
                    UISequence = sequence;
                }
            }
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class Package : PlannedItem<RequestState>
    {
        public Package(string id, BundleInfo bundle = null)
        {
            Id = id;
            Features = new ObservableDictionary<string, Feature>();
            // The feature-tree info is looked up only when a bundle is given; without one, the
            // package gets just its Id as its name.
            ReadFeatureTreeInfo(bundle == null ? null : bundle.GetFeatureTreeInfo(id));
        }

        /// <summary>
        /// Keyed by feature id, kept in order of addition, and observable so that the feature tree
        /// updates.
        /// </summary>
        public ObservableDictionary<string, Feature> Features { get; private set; }

        public PackageState State { get; set; }

        public ActionState Execute { get; set; }

        public ActionState Rollback { get; set; }
    }

    public class Feature : PlannedItem<FeatureState>
    {
        public Feature(string id, FeatureState state, Package package, BundleInfo bundle = null)
        {
            Id = id;
            State = state;
            Package = package;
            // The info is looked up by package id and feature id together, so package must not be
            // null.
            ReadFeatureTreeInfo(bundle == null ? null : bundle.GetFeatureTreeInfo(package.Id, id));
        }

        public Package Package { get; private set; }

        public FeatureState State { get; set; }
    }
}

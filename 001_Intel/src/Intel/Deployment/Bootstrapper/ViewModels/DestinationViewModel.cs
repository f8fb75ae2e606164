/*
 * Lets the user pick an install folder and keeps it checked and ready to commit. A typed or
 * browsed Path is validated on each change, which sets IsPathValid, and IsPathInvalid is kept as
 * its opposite. For every valid path, the nearest existing ancestor folder is cached so the folder
 * browser can open there. Path starts from Bundle.InstallFolder, Reset restores a static starting
 * folder shared by all instances, and Bundle.InstallFolder is written back only through
 * NextAction.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

using Intel.Deployment.Bootstrapper.Models;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class DestinationViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so it is shared by every instance: the first InitializePath that finds a
        /// non-null value fixes it, and later instances keep it.
        /// </summary>
        private static string InitialInstallFolder = null;

        /// <summary>
        /// Nearest existing folder at or above the last valid Path, or null; an invalid Path leaves
        /// the previous value in place.
        /// </summary>
        private string ExistingParent;

        public static readonly DependencyProperty PathProperty =
            DO.DependencyPropertyRegister<DestinationViewModel, string>("Path", default(string),
                o => o.OnPathChanged
            );

        public static readonly DependencyProperty IsPathValidProperty =
            DO.DependencyPropertyRegister<DestinationViewModel, bool>("IsPathValid", false,
                o => o.OnIsPathValidChanged
            );

        /// <summary>
        /// Defaults to true so that it agrees with IsPathValid's default of false before any path
        /// is set.
        /// </summary>
        public static readonly DependencyProperty IsPathInvalidProperty =
            DO.DependencyPropertyRegister<DestinationViewModel, bool>("IsPathInvalid", true,
                o => o.OnIsPathInvalidChanged
            );

        public static readonly DependencyProperty ChangeCommandProperty =
            DO.DependencyPropertyRegister<DestinationViewModel, ICommand>("ChangeCommand");

        public static readonly DependencyProperty ResetCommandProperty =
            DO.DependencyPropertyRegister<DestinationViewModel, ICommand>("ResetCommand");

        /// <summary>
        /// Design mode skips setup here, but the Wizard constructor always runs it.
        /// </summary>
        public DestinationViewModel()
        {
            if (!IsInDesignMode)
            {
                InitializePath();
                InitializeCommands();
            }
        }

        public DestinationViewModel(Wizard wizard)
            : base(wizard)
        {
            InitializePath();
            InitializeCommands();
        }

        public string Path
        {
            get { return (string)System.Windows.Extensions.GetValueThreadSafe(this, PathProperty); }
            set { System.Windows.Extensions.SetValueThreadSafe(this, PathProperty, value); }
        }

        public bool IsPathValid
        {
            get { return (bool)System.Windows.Extensions.GetValueThreadSafe(this, IsPathValidProperty); }
            set { System.Windows.Extensions.SetValueThreadSafe(this, IsPathValidProperty, value); }
        }

        public bool IsPathInvalid
        {
            get { return (bool)System.Windows.Extensions.GetValueThreadSafe(this, IsPathInvalidProperty); }
            set { System.Windows.Extensions.SetValueThreadSafe(this, IsPathInvalidProperty, value); }
        }

        /// <summary>
        /// Only a valid path refreshes ExistingParent, so after a bad entry the browser still opens
        /// at the last good folder.
        /// </summary>
        protected virtual void OnPathChanged(string oldValue, string newValue)
        {
            var isPathValid = ValidatePath(Path);

            if (isPathValid)
            {
                ExistingParent = GetExistingParent();
            }

            IsPathValid = isPathValid;
        }

        protected virtual void OnIsPathValidChanged(bool newValue)
        {
            IsPathInvalid = !newValue;
        }

        protected virtual void OnIsPathInvalidChanged()
        {
        }

        /// <summary>
        /// An invalid Bundle.InstallFolder is not assigned, so Path keeps its default of null.
        /// InitialInstallFolder prefers Bundle.DefaultInstallFolder and otherwise takes this Path;
        /// if both are null it stays null and the next instance tries again.
        /// </summary>
        protected virtual void InitializePath()
        {
            var installFolder = Bundle.InstallFolder;

            if (ValidatePath(installFolder))
            {
                Path = installFolder;
            }

            if (InitialInstallFolder == null)
            {
                InitialInstallFolder = Bundle.DefaultInstallFolder ?? Path;
            }
        }

        protected virtual void InitializeCommands()
        {
            ChangeCommand = new RelayCommand(OnChangeButtonPressed);
            ResetCommand = new RelayCommand(OnResetButtonPressed);
            // Edits to Path change only this view model; the bundle variable is written when
            // NextAction runs.
            NextAction = UpdateBundleVariable;
        }

        protected virtual void UpdateBundleVariable()
        {
            Bundle.InstallFolder = Path;
        }

        protected virtual void OnChangeButtonPressed()
        {
            using (var folderBrowserDialog = new FolderBrowserDialog())
            {
                folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;

                // The browser is only preselected when the cached parent still exists on disk.
                if (Directory.Exists(ExistingParent))
                {
                    folderBrowserDialog.SelectedPath = ExistingParent;
                }

                var dialogResult = folderBrowserDialog.ShowDialog();

                // A folder is accepted only when the user confirms and it exists, so cancelling
                // leaves Path unchanged.
                if (dialogResult == DialogResult.OK &&
                    Directory.Exists(folderBrowserDialog.SelectedPath))
                {
                    Path = folderBrowserDialog.SelectedPath;
                }
            }
        }

        protected virtual void OnResetButtonPressed()
        {
            // If no starting folder was ever found, Reset does nothing.
            if (InitialInstallFolder != null)
            {
                Path = InitialInstallFolder;
            }
        }

        /// <summary>
        /// GetFullPath is called only to throw on a null, empty or malformed path, which the catch
        /// turns into false. The path must also be rooted, so "C:\App" passes but "Apps\App" fails.
        /// </summary>
        protected virtual bool ValidatePath(string path)
        {
            try
            {
                System.IO.Path.GetFullPath(path);
                return System.IO.Path.IsPathRooted(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Walks up from Path until a folder exists. For example, if only C:\Foo exists,
        /// "C:\Foo\Bar\Baz" gives "C:\Foo\Bar" and then "C:\Foo". Any exception ends the walk, and
        /// the final Exists check returns null unless an existing folder was reached.
        /// </summary>
        protected virtual string GetExistingParent()
        {
            var parent = Path;

            try
            {
                while (!String.IsNullOrWhiteSpace(parent) &&
                       !Directory.Exists(parent))
                {
                    parent = Directory.GetParent(parent).FullName;
                }
            }
            catch { }

            return Directory.Exists(parent) ? parent : null;
        }

        public ICommand ChangeCommand
        {
            get { return (ICommand)System.Windows.Extensions.GetValueThreadSafe(this, ChangeCommandProperty); }
            set { System.Windows.Extensions.SetValueThreadSafe(this, ChangeCommandProperty, value); }
        }

        public ICommand ResetCommand
        {
            get { return (ICommand)System.Windows.Extensions.GetValueThreadSafe(this, ResetCommandProperty); }
            set { System.Windows.Extensions.SetValueThreadSafe(this, ResetCommandProperty, value); }
        }
    }
}

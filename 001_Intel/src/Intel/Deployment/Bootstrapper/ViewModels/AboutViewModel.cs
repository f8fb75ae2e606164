/*
 * Supplies an About view with the product name, package and installed versions, framework version,
 * license and readme text, and a per-driver version list. In design mode, fixed sample data is
 * used instead. Otherwise, values come from the bundle, the installed version is filled in when
 * detection completes, and drivers are gathered on a background thread. Values changed off the UI
 * thread go through dependency properties with thread-safe accessors, and the driver list is
 * filled through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Windows;
using Intel.Tools.DeviceManager;

namespace Intel.Deployment.Bootstrapper.ViewModels {
	public class AboutViewModel : BaseViewModel {
		public static readonly DependencyProperty InstalledProductVersionProperty = DO.DependencyPropertyRegister<AboutViewModel, string>("InstalledProductVersion");
		public static readonly DependencyProperty HasDriversProperty = DO.DependencyPropertyRegister<AboutViewModel, bool>("HasDrivers");

		public AboutViewModel()
		{
			this.DriverVersions = new ObservableCollection<string[]>();
			// Recomputed on every collection change, so the AddRange of drivers flips HasDrivers
			// to true once any entry arrives.
			this.DriverVersions.CollectionChanged += (s, e) => this.HasDrivers = this.DriverVersions.Count > 0;

			if (this.IsInDesignMode) {
				InitializeDesignTimeData();
			} else {
				this.ProductName = this.Bundle.Name;
				this.ProductVersion = String.Format(Resource.GenericString_Name_Value, Resource.AboutView_PackageVersion, this.Bundle.Version);
				this.InstalledProductVersion = String.Format(Resource.GenericString_Name_Value, Resource.AboutView_InstalledVersion, Resource.AboutView_NotInstalled);
				this.IIFVersion = String.Format(Resource.GenericString_Format_Space_Separated, Resource.IIFName, this.Bundle.IIFVersion);

				this.LicenseFileContents = ResourceStrings.GetString(Bundle.ResourceId_License);
				this.ReadmeFileContents = ResourceStrings.GetString(Bundle.ResourceId_Readme);
				// A null resource string means the bundle carries no such file.
				this.HasLicense = this.LicenseFileContents != null;
				this.HasReadme = this.ReadmeFileContents != null;

				AssignInstalledVersion();
				BeginGetDrivers();
			}
		}

		public string ProductName { get; private set; }

		public string ProductVersion { get; private set; }

		public string InstalledProductVersion {
			get { return (string)this.GetValueThreadSafe(InstalledProductVersionProperty); }
			set { this.SetValueThreadSafe(InstalledProductVersionProperty, value); }
		}

		public string IIFVersion { get; private set; }

		public ObservableCollection<string[]> DriverVersions { get; set; }

		public bool HasDrivers {
			get { return (bool)this.GetValueThreadSafe(HasDriversProperty); }
			set { this.SetValueThreadSafe(HasDriversProperty, value); }
		}

		public string LicenseFileContents { get; set; }

		public string ReadmeFileContents { get; set; }

		public bool HasLicense { get; set; }

		public bool HasReadme { get; set; }

		void InitializeDesignTimeData()
		{
			this.ProductName = "Intel(R) Awesome Product";
			this.ProductVersion = String.Format(Resource.GenericString_Name_Value, Resource.AboutView_PackageVersion, "1.2.3.4567");
			this.InstalledProductVersion = String.Format(Resource.GenericString_Name_Value, Resource.AboutView_InstalledVersion, Resource.AboutView_NotInstalled);
			this.IIFVersion = String.Format(Resource.GenericString_Format_Space_Separated, Resource.IIFName, "4.0.1234");
			this.DriverVersions.Add(new string[] { "Driver 1", "1.2.3.4567", "9.8.7.6543" });
			this.DriverVersions.Add(new string[] { "Driver 2", "1.2.3.4567", null });
			this.DriverVersions.Add(new string[] { "Driver 3", "0.0.1", null });
			this.LicenseFileContents = "These are the contents of the license file.";
			this.ReadmeFileContents = "These are the contents of the readme file.";
		}

		protected virtual void AssignInstalledVersion()
		{
			// Each call adds another handler. If InstalledVersion is still null after detection,
			// the "not installed" text stays.
			BA.Current.DetectComplete += (s, e) => {
				var version = this.Bundle.InstalledVersion;
				if (version != null) {
					this.InstalledProductVersion = String.Format(Resource.GenericString_Name_Value, Resource.AboutView_InstalledVersion, version);
				}
			};
		}

		protected void BeginGetDrivers()
		{
			// All exceptions are swallowed, so a failed extraction leaves the list empty and
			// HasDrivers false.
			var thread = new Thread(() => {
				try {
					GetDrivers();
				} catch { }
			});
			thread.Start();
		}

		protected void GetDrivers()
		{
			var driverList = new List<string[]>();
			// The temporary folder holding the extracted INF files is disposed once scanning ends.
			using (Folder extractFolder = TempFolder.Create()) {
				Engine.ExtractInf(extractFolder);
				var infFiles = Directory.GetFiles(extractFolder.FullName, "*.inf", SearchOption.AllDirectories);

				foreach (var infFile in infFiles) {
					var driver = new Driver(infFile);
					var driverArray = new string[3];

					// Each entry holds the relative path, the package version and the installed
					// version. For example, folder "C:\T" and file "C:\T\a\x.inf" give "a\x.inf".
					driverArray[0] = infFile.Substring(extractFolder.FullName.Length + 1);
					// A missing version or an uninstalled driver surfaces as
					// NullReferenceException and leaves that slot null.
					try {
						driverArray[1] = driver.Version.Version.ToString();
					} catch (NullReferenceException) { }
					try {
						driverArray[2] = driver.InstalledDriver.Version.Version.ToString();
					} catch (NullReferenceException) { }

					driverList.Add(driverArray);
				}
			}

			// Invoke blocks this worker until the UI thread has added all drivers in one AddRange.
			this.Dispatcher.Invoke((Action)(() => {
				this.DriverVersions.AddRange(driverList);
			}));
		}
	}
}

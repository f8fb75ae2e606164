/*
 * Turns the bootstrapper's command line into installer settings, most of them kept as bundle
 * variables, so that display, restart, resume and action override the engine's Command values once
 * they are written. Initialize stores the bootstrapper application and writes defaults. It then
 * checks the raw arguments, lets CommandLineParser fill the switch-bound properties and run the
 * ValidateArgument methods, and finally checks the combined result. Failures during checking and
 * parsing leave as a Win32Exception with code 1639. The constructor publishes the newest instance
 * through Current, and members that reach Bundle or Command need Initialize to have run first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Milazo.Tools.CommandLine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper {
	public class CommandSettings : SettingsBase<CommandSettings> {
		#region Properties

		private const int ERROR_INVALID_COMMAND_LINE = 1639;

		/// <summary>
		/// Set only by Initialize; until then Command, Bundle and every property built on them
		/// dereference null.
		/// </summary>
		private BA _BA;
		private ParserInfo _ParserInfo;

		public CommandSettings()
		{
			Current = this;
		}

		public static CommandSettings Current { get; private set; }

		protected virtual ParserInfo ParserInfo
		{
			get {
				// Built once and cached. Switch characters are allowed inside argument values, and
				// arguments no switch consumes are allowed rather than rejected.
				if (_ParserInfo == null) {
					_ParserInfo = ParserInfo.Default;
					_ParserInfo.AllowSwitchCharsInArguments = true;
					_ParserInfo.UnconsumedArgumentMode = UnconsumedArgumentMode.Allow;
				}
				return _ParserInfo;
			}
		}

		public System.Globalization.CultureInfo Culture {
			get { return System.Threading.Thread.CurrentThread.CurrentUICulture; }
			set {
				if (value != Thread.CurrentThread.CurrentUICulture) {
					Thread.CurrentThread.CurrentUICulture = value;
				}
			}
		}

		public bool NDABuild {
			get { return false; }
		}

		protected Command Command { get { return _BA.Command; } }

		protected BundleInfo Bundle { get { return _BA.Bundle; } }

		public Display Display {
			// The bundle variable "IIFDisplay" wins once set; otherwise the engine's
			// Command.Display is used. Restart and Resume follow the same pattern with their own
			// variables.
			get { return (Display)(Bundle.GetNumberOrNull("IIFDisplay") ?? (long)Command.Display); }
			protected set { Bundle.SetNumber("IIFDisplay", (int)value); }
		}

		public Restart Restart {
			get { return (Restart)(Bundle.GetNumberOrNull("IIFRestart") ?? (long)Command.Restart); }
			protected set { Bundle.SetNumber("IIFRestart", (int)value); }
		}

		public ResumeType Resume {
			get { return (ResumeType)(Bundle.GetNumberOrNull("IIFResume") ?? (long)Command.Resume); }
			protected set { Bundle.SetNumber("IIFResume", (int)value); }
		}

		[Switch("ver", IIFAction.About), Switch("about", IIFAction.About)]
		[Switch("noinstall", IIFAction.NoInstall)]
		public IIFAction Action {
			get { return (IIFAction)(Bundle.GetNumberOrNull("IIFAction") ?? 0); }
			set {
				// The action only ratchets upward: a value whose integer is not greater than the
				// stored one (0 when unset) is silently dropped, so the final action is the
				// highest-ranked one requested.
				if ((int)value > (int)Action) {
					Bundle.SetNumber("IIFAction", (int)value);
				}
			}
		}

		/// <summary>
		/// The error flag on Obsolete makes any compiled use of this property fail; only the parser
		/// reaches it, through the "p" or "path" switch.
		/// </summary>
		[Switch("p"), Obsolete("This property exists only to facilitate setting the installation folder from the command-line. Use BundleInfo.InstallFolder instead.", true)]
		[Switch("path")]
		public string InstallFolder {
			get { return Bundle.InstallFolder; }
			set { Bundle.InstallFolder = value; }
		}

		private string _ExtractPath;
		[Switch("extract")]
		[Switch("extractinf")]
		[Switch("extractmup")]
		public string ExtractPath {
			get { return _ExtractPath; }
			// Stored as an absolute path resolved against the current directory. An invalid or
			// empty value makes GetFullPath throw, which Initialize turns into code 1639.
			set { _ExtractPath = Path.GetFullPath(value); }
		}

		[Switch("lcid")]
		[Switch("lang")]
		public string LCID {
			set {
				try {
					try {
						// The value is first read as a hexadecimal culture id, so "409" gives
						// 1033. If parsing or lookup fails, it is treated as a culture name such
						// as "en-US", and if that also fails, an ArgumentException is raised.
						var lcid = Convert.ToInt32(value, 16);
						this.Culture = System.Globalization.CultureInfo.GetCultureInfo(lcid);
					} catch {
						this.Culture = System.Globalization.CultureInfo.GetCultureInfo(value);
					}
				} catch (Exception e) {
					throw new ArgumentException("Invalid language identifier: " + value, e);
				}
			}
		}

		[Switch("downgrade", true)]
		public bool ForceDowngrade { get; set; }

		[Switch("mupbehavior", true)]
		public bool MupBehavior { get; set; }

		[Switch("driveronly", true)]
		public bool InstallDriverOnly { get; set; }

		/// <summary>
		/// "launchapp" sets true and "nolaunch" sets false on the same bundle value.
		/// </summary>
		[Switch("launchapp", true), Switch("nolaunch", false)]
		public bool LaunchApplication {
			get { return Bundle.LaunchApplication; }
			set { Bundle.LaunchApplication = value; }
		}

		private const string SUPPRESSDRIVERINSTALLATION_Property = "IIF_SUPPRESSDRIVERINSTALLATION";

		public bool InstallDrivers {
			// Stored inverted, as a suppress flag, so an unset variable reads as drivers enabled.
			get { return !Bundle.GetBoolean(SUPPRESSDRIVERINSTALLATION_Property); }
			set { Bundle.SetBoolean(SUPPRESSDRIVERINSTALLATION_Property, !value); }
		}

		private const string DRIVERSIG_Property = "IIF_DRIVERSIG";

		[Switch("drvsig")]
		public string CatalogSource {
			get { return Bundle.GetStringOrNull(DRIVERSIG_Property); }
			set { Bundle.SetString(DRIVERSIG_Property, Path.GetFullPath(value)); }
		}

		private const string DRIVERSOURCE_Property = "IIF_DRIVERSOURCE";

		[Switch("drvsource")]
		public string DriverSource {
			get { return Bundle.GetStringOrNull(DRIVERSOURCE_Property); }
			set { Bundle.SetString(DRIVERSOURCE_Property, Path.GetFullPath(value)); }
		}
		#endregion

		#region Validation

		[ValidateArgument("extract")]
		public bool ValidateExtractLocation(string extractPath)
		{
			// Accepts any path but records the matching extract action; because Action only rises,
			// combining extract switches keeps the highest-ranked one.
			Action = IIFAction.Extract;
			return true;
		}

		[ValidateArgument("extractinf")]
		public bool ValidateExtractInfLocation(string extractPath)
		{
			Action = IIFAction.ExtractInf;
			return true;
		}

		[ValidateArgument("extractmup")]
		public bool ValidateExtractMupLocation(string extractPath)
		{
			Action = IIFAction.ExtractMup;
			return true;
		}

		[ValidateArgument("drvsig")]
		public bool ValidateCatalogSource(string catalogSource)
		{
			// Requires a non-blank path to an existing file whose extension is ".cat", compared
			// case-insensitively.
			return !String.IsNullOrWhiteSpace(catalogSource) && File.Exists(catalogSource) && Path.GetExtension(catalogSource).ToLowerInvariant() == ".cat";
		}

		[ValidateArgument("drvsource")]
		public bool ValidateDriverSource(string driverSource)
		{
			return !String.IsNullOrWhiteSpace(driverSource) && Directory.Exists(driverSource);
		}

		#endregion

		/// <summary>
		/// Runs before parsing, so it sees only the engine's command values and the defaults.
		/// </summary>
		protected virtual void VerifyPreParseSettings()
		{
			VerifyLaunchAction();
			VerifyDisplay();
			VerifyUnsupportedArgs();
		}

		protected virtual void VerifyLaunchAction()
		{
			try {
				// Any exception from mapping the engine action means it is unsupported. A
				// successful mapping still only replaces the Install default if it ranks higher.
				this.Action = this.Command.Action.ToIIFAction();
			} catch (Exception e) {
				Log.WriteException("The IIF installer does not support the '{0}' action.", this.Command.Action);
				Log.WriteException(e);
				throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
			}
		}

		protected virtual void VerifyDisplay()
		{
			// Rejects any display value other than these four.
			switch (Display) {
				case Display.Embedded:
				case Display.None:
				case Display.Passive:
				case Display.Full:
					break;
				default:
					throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
			}
		}

		protected virtual void VerifyRestart()
		{
			switch (Restart) {
				case Restart.Never:
				case Restart.Automatic:
				case Restart.Always:
					// With full display, the restart value is only logged as ignored. Prompt is
					// accepted only with full display.
					if (Display == Display.Full) {
						Log.WriteLine("Display is interactive, ignore restart value: " + Restart);
					}
					break;
				case Restart.Prompt:
					if (Display != Display.Full) {
						throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
					}
					break;
				default:
					throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
			}

		}

		protected virtual void VerifyUnsupportedArgs()
		{
			// Reads the process's own arguments rather than the engine's. It rejects any whole
			// argument equal to "-package", "/package", "-update" or "/update", matched
			// case-sensitively.
			var args = Environment.GetCommandLineArgs();
				string pattern = "^(-|/){0}$";
				var packagePattern = String.Format(pattern, "package");
				var updatePattern = String.Format(pattern, "update");

				if (args.Any(arg => Regex.IsMatch(arg, packagePattern))
					|| args.Any(arg => Regex.IsMatch(arg, updatePattern))){

					throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
				}
		}

		/// <summary>
		/// Runs after parsing, so values set by switches are included in the checks.
		/// </summary>
		protected virtual void VerifyPostParseSettings()
		{
			VerifyAction();
			VerifyRestart();
		}

		protected virtual void VerifyAction()
		{
			switch (this.Action) {
				case IIFAction.Modify:
				case IIFAction.Repair:
				case IIFAction.Uninstall:
					// Modify, repair and uninstall require the bundle to be installed already.
					if (!Bundle.IsAlreadyInstalled) {
						Log.WriteException("Cannot run the '{0}' action when the bundle is not already installed.", this.Action);
						throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
					}
					break;
			}

			// Under None or Passive display, UI-only or interactive actions fail, and so does
			// Install over an existing installation.
			if (this.Display == Display.None || this.Display == Display.Passive) {
				if (Extensions.IsUIOnlyAction(this.Action) || Extensions.IsInteractiveUIRequired(this.Action)) {
					Log.WriteException("The '{0}' action requires full display: '{1}'", this.Action, this.Display);
					throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
				}

				if (this.Action == IIFAction.Install && Bundle.IsAlreadyInstalled) {
					Log.WriteException("Full display is required when sidegrading. Display: {0}", this.Display);
					throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
				}
			}

			// None additionally rejects any action for which IsUIRequired is true, even one
			// Passive would allow.
			if (this.Display == Display.None && this.Action.IsUIRequired()) {
				Log.WriteException("The '{0}' action requires UI. Display: '{1}'", this.Action, this.Display);
				throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
			}

			// A driver catalog or driver source is accepted only with the Install action.
			if (this.Action != IIFAction.Install) {
				if (!String.IsNullOrWhiteSpace(CatalogSource)) {
					Log.WriteException("Catalog source can only be specified when installing.");
					throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
				}

				if (!String.IsNullOrWhiteSpace(DriverSource)) {
					Log.WriteException("Driver source can only be specified when installing.");
					throw new Win32Exception(ERROR_INVALID_COMMAND_LINE);
				}
			}
		}

		public virtual void Initialize(BA bootstrapperApplication)
		{
			this._BA = bootstrapperApplication;
			// Runs outside the try, so a failure while writing defaults propagates unwrapped.
			SetDefaultValues();

			try {
				VerifyPreParseSettings();
				CommandLineParser.GetSettings<CommandSettings>(this, ParserInfo, Command.GetCommandLineArgs());
				VerifyPostParseSettings();
			} catch (Win32Exception) {
				// Keeps an existing Win32 code; any other exception becomes code 1639 carrying its
				// message.
				throw;
			} catch (Exception e) {
				throw new Win32Exception(ERROR_INVALID_COMMAND_LINE, e.Message);
			}
		}

		protected virtual void SetDefaultValues()
		{
			this.GlobalUnconsumedArguments = new string[] { };
			// Has effect only when the stored action ranks below Install, for example when it is
			// unset.
			this.Action = IIFAction.Install;
			// Copies the engine values into bundle variables, so later reads come from the bundle.
			this.Display = Command.Display;
			this.Restart = Command.Restart;
			this.Resume = Command.Resume;
			this.Culture = System.Globalization.CultureInfo.CurrentUICulture;
			this.ForceDowngrade = false;
			this.InstallDrivers = true;
			this.MupBehavior = false;
			this.InstallDriverOnly = false;
		}
	}
}

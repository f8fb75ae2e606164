/*
 * Defines the installer's actions, a flag set that says which stages each action runs, and fixed
 * integer error codes. Each behavior combo is a bitwise OR of single-stage flags. For example,
 * ExtractBehavior is Extract | ConfirmCompletion, which is 0x8 | 0x10 = 0x18.
 */
using System;
using System.Linq;

namespace Intel.Deployment.Bootstrapper
{
    public enum IIFAction
	{
	    Install				= 0x0000175,						
        Modify              = 0x0011D76,
	    Repair              = 0x0021177,
	    Uninstall           = 0x0031173,
        Extract             = 0x0100180,
	    ExtractInf          = 0x0200180,
	    ExtractMup          = 0x0400180,
        NoInstall			= 0x1000E00,
      	About               = 0x2000E10,
   	    Help                = 0x7FFF0E01
	};

	/// <summary>
	/// Each base member is one bit, so combos can be tested with &amp; or HasFlag against a single
	/// stage.
	/// </summary>
	[Flags]
	public enum IIFActionBehavior
	{
		None				= 0x0000000,
		Detect				= 0x0000001,
		Plan				= 0x0000002,
		Apply				= 0x0000004,
		Extract				= 0x0000008,
		ConfirmCompletion	= 0x0000010,
		UIOnly				= 0x0000020,
		UIRequired			= 0x0000040,
		InteractiveUIRequired = 0x0000080,
		SidegradeAction	    = 0x0000100,

		/// <summary>
		/// This is 0x1 | 0x2 | 0x4 = 0x7.
		/// </summary>
		SystemChanges       = (Detect | Plan | Apply),

        // Behavioral combos: these are useful when you want to only handle the install stages specified in the behavior.
		InstallBehavior     = (Detect | Plan | Apply | ConfirmCompletion),                   // No UI
        ModifyBehavior      = (Detect | Plan | Apply | UIRequired | InteractiveUIRequired | ConfirmCompletion | SidegradeAction),
		RepairBehavior      = (Detect | Plan | Apply | ConfirmCompletion | SidegradeAction),
		UninstallBehavior   = (Detect | Plan | Apply | ConfirmCompletion | SidegradeAction),
		/// <summary>
		/// These three extract combos have the same value 0x18, so a behavior value cannot tell
		/// them apart.
		/// </summary>
		ExtractBehavior     = (Extract | ConfirmCompletion),                     
		ExtractInfBehavior  = (Extract | ConfirmCompletion),
		ExtractMupBehavior  = (Extract | ConfirmCompletion),
		NoInstallBehavior   = (UIOnly | UIRequired | InteractiveUIRequired),
		AboutBehavior       = (UIOnly | Detect | UIRequired | InteractiveUIRequired),						
		HelpBehavior        = (UIOnly | UIRequired | InteractiveUIRequired)	// No plan
	};

    /// <summary>
    /// These IIF errors use a message numbering format based on recommendations from the Windows installer XML toolset team.
    /// </summary>
    public static class IIFError
    {
        public const string ResourceIdErrorMessageIndicator = "ErrorMessage_";

        /// <summary>
        /// Each code below is ErrorBase plus a small offset, from 20001 to 20010.
        /// </summary>
        public const int ErrorBase = 20000;

        public const int RebootPending = 20001;
        public const int InvalidOperatingSystem = 20002;
        /// <summary>
        /// Passing true makes any use of this constant a compile error, not just a warning.
        /// </summary>
        [Obsolete("This error is no longer valid, since this installer is capable of installing the .Net Framework.", true)]
        public const int InvalidDotNetVersion = 20003;
        public const int NoDeviceMatch = 20004;
        public const int Extract = 20007;
        public const int BadPath = 20009;

        /// <summary>
        /// These codes are not declared in numeric order.
        /// </summary>
        public const int DowngradeRefused = 20005;
        public const int DowngradeDetected = 20008;
        public const int InvalidBuildConfig = 20010;
    }
}

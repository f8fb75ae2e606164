/*
 * Runs a Burn (WiX) bootstrapper application from start to exit code. Run sets up logging, command
 * settings and localized strings, takes cross-process concurrency mutexes, and then blocks in the
 * WPF Dispatcher loop until something shuts it down; it then passes Result to Engine.Quit. The
 * phases are chained through engine callbacks. Detect leads to OnDetectComplete and Plan, and
 * OnPlanComplete leads either to wizard pages or straight to Apply. A ConfirmationView can start a
 * second plan pass through ReplanAndApply. OnApplyComplete ends on a finish or restart page, an
 * approved exe launch, or a shutdown. Result, OverrideError, OverrideRebootRequired, Replanning
 * and Bundle.Packages are shared across these callbacks, and most failures go through
 * IndicateError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using Microsoft.Win32;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Intel.Deployment.Bootstrapper;
using Intel.Deployment.Bootstrapper.Models;
using Intel.Deployment.WindowsInstaller;
using ViewModel = Intel.Deployment.Bootstrapper.Models;
using BurnResult = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Bootstrapper application whose engine callbacks and UI actions all write into one shared
    /// Result, which becomes the process exit code in Run.
    /// </summary>
    public class BA : ExtractableBA, IWorkAlone, INeverCrash
    {
        /// <summary>
        /// Prefix that marks an engine error message as carrying an explicit exit code.
        /// TryGetIIFOverrideError parses the text after it as an integer, so
        /// "IIFErrorOverride_1618" yields 1618.
        /// </summary>
        private const string ErrorOverrideIndicator = "IIFErrorOverride_";
        /// <summary>
        /// Exit code Run returns for any non-Win32 exception. FilterExitCode also falls back to it
        /// for codes not allowed under MUP behavior.
        /// </summary>
        private const int DefaultSetupErrorCode = 1603;

        /// <summary>
        /// Set when an MSI message carries custom-action info 3010.
        /// OnApplyComplete_RetainRestartInfo then raises the engine's restart value to at least
        /// RestartRequired.
        /// </summary>
        internal bool OverrideRebootRequired = false;
        /// <summary>
        /// Product codes gathered during detection. OnPlanRelatedBundle compares them to BundleId
        /// without regard to case and plans each match as Absent when the engine requested None.
        /// </summary>
        private List<String> BundlesToForceRemoval;
        /// <summary>
        /// False during the first plan pass, and set to true by ReplanAndApply for every later
        /// pass. Plan callbacks and OnPlanComplete read it to choose their branch. It is volatile
        /// because it is written by a UI action and read in engine callbacks, which may run on
        /// another thread.
        /// </summary>
        private volatile bool Replanning = false;
        /// <summary>
        /// Lazily built cache behind MupMappableExitCodes; it stays null until that property is
        /// first read.
        /// </summary>
        private int[] _MupMappableExitCodes;
        /// <summary>
        /// Named mutexes this process holds for the whole of RunSetup. CreateConcurrencyLockMutex
        /// fills the list, and LeaveConcurrencyLock releases, closes and clears it.
        /// </summary>
        private List<Mutex> ConcurrencyMutexes;
        
        #region Constructor
        
        /// <summary>
        /// Bootstrapper constructor.
        /// </summary>
        public BA()
        {
            // Each construction replaces the static Current, so static callers reach the most
            // recently built instance.
            Current = this;
            ConcurrencyMutexes = new List<Mutex>();
            BundlesToForceRemoval = new List<String>();
        }

        #endregion


        #region Properties

        /// <summary>
        /// Static handle to the running bootstrapper, assigned in the constructor.
        /// </summary>
        public static BA Current { get; protected set; }

        /// <summary>
        /// The root UI model, which drives the UI pages and navigation.
        /// </summary>
        public Wizard Wizard { get; set; }

        /// <summary>
        /// The top-level UI element.
        /// </summary>
        public virtual Window Window { get; set; }
                
        /// <summary>
        /// Gets or sets the main application dispatcher. UI operations must occur on the
        /// dispatcher thread. Operations on other threads should generally use the Dispatcher
        /// to make calls into the UI or data model.
        /// </summary>
        protected virtual Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Command-line settings for behavior and UI rendering.
        /// </summary>
        public virtual CommandSettings CommandSettings { get; set; }

        /// <summary>
        /// An exposed list of properties and properties about the Burn Bundle on behalf of the
        /// consumers of Burn, including UI pages.
        /// </summary>
        public virtual BundleInfo Bundle { get; set; }

        /// <summary>
        /// The final process result to return to the parent process (Burn Engine).
        /// </summary>
        public int Result { protected get; set; }


        /// <summary>
        /// Exit code taken from an engine error by GetMoreErrorInformation. When set,
        /// OnApplyComplete uses it instead of the apply status. For example, an override of 1618
        /// with a status of 0 still ends in IndicateError(1618).
        /// </summary>
        internal int? OverrideError = null;

        /// <summary>
        /// MUP currently fails for all errors that are not mapped to one of a small subset of the defined
        /// MBA Automation Extension error codes.  When running in the context of an automatic update, some
        /// other error codes are mapped for support purposes.
        /// </summary>
        private int[] MupMappableExitCodes
        { 
            // Builds the array on first access and returns the same instance afterwards.
            // FilterExitCode only tests membership, so the order of the entries does not matter.
            get
            {
                // Null marks the cache as not yet built; once assigned it is never cleared.
                if (_MupMappableExitCodes == null)
                {
                    _MupMappableExitCodes = new int[] { 
                        0,
                        5, 
                        1633, 
                        1223, 
                        1602, 
                        DefaultSetupErrorCode,
                        1639, 
                        1641, 
                        3010, 
                        IIFError.DowngradeRefused
                    };
                }
                
                return _MupMappableExitCodes;
            }
        }

        #endregion


        #region Bootstrapper Options

        #region EnsureResourcesExist

        /// <summary>
        /// First step of Run. Logging is set up before the checks, so the exceptions thrown below
        /// can be logged by Run's generic catch, which maps them to DefaultSetupErrorCode. The
        /// Dispatcher defaults to the calling thread's dispatcher, which is the one RunSetup later
        /// blocks on.
        /// </summary>
        public virtual void EnsureResourcesExist()
        {
            // Initialize enough infrastructure for the application to be able to log.

            Log.Initialize(LogCallback, "** IIF **");
            // Registers this assembly's resources with ResourceStrings. Later lookups of the
            // product name and the ErrorMessage_ keys depend on it.
            ResourceStrings.AddResourceManager(Resource.ResourceManager, givePriority: true);
            
            #region Check for proper initialization order

            // Sanity check: the command must be initialized before entry into the EntryPoint.
            if (Command.Action == LaunchAction.Unknown)
            {
                throw new Exception("The setup application's Command property has not been initialized.");
            }

            // Sanity check: the engine must be initialized before entry into the EntryPoint.
            if (Engine == null)
            {
                throw new Exception("The setup application's Engine property has not been initialized.");
            }

            #endregion

            // Initialize internal data structures with defaults, where required.

            if (Dispatcher == null)
            {
                // Only fills the dispatcher when none was assigned, so a subclass or caller can
                // supply its own.
                Dispatcher = Dispatcher.CurrentDispatcher;
            }

            if (Bundle == null)
            {
                // A BundleInfo is created only when none was supplied beforehand; it is built from
                // the Engine checked above.
                Bundle = new BundleInfo(Engine);
            }
        }

        #endregion

        #region LogCallback

        /// <summary>
        /// Sink that Log.Initialize forwards every message to. The lock serializes writes coming
        /// from engine and UI threads. A failing write is swallowed, so logging never throws into
        /// the caller, and it is only shown in a message box when a debugger is attached. The cast
        /// assumes the two LogLevel enums share numeric values.
        /// </summary>
        protected virtual void LogCallback(string message, System.LogLevel logLevel)
        {
            lock (this)
            {
                try
                {
                    // Converts the System.LogLevel value to the engine's LogLevel by numeric cast
                    // before writing through the engine.
                    Engine.Log((Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel)logLevel, message);
                }
                catch (Exception ex)
                {
                    // Swallow any exception caused by failed logging, but make it very, very visible 
                    // to anybody who might be in the debugger.

                    if (Debugger.IsAttached)
                    {
                        MessageBox.Show(message + "\n" + ex.Message + "\n" + ex.StackTrace);
                    }
                }
            }
        }

        #endregion

        #region LogInformation

        /// <summary>
        /// Writes the command line and the version facts to the log. It needs Bundle, so it must
        /// run after EnsureResourcesExist.
        /// </summary>
        protected virtual void LogInformation()
        {
            int argCount = 0;

            // Arguments are numbered from 1, because argCount is pre-incremented before each
            // write.
            foreach (var arg in Command.GetCommandLineArgs())
            {
                Log.WriteLine("Command line arg {0}: '{1}'", ++argCount, arg);
            }

            // A missing version is logged as "not found" instead of throwing on ToString.
            string bundleVer = (Bundle.Version != null) ? Bundle.Version.ToString() : "not found";
            string installerVer = (Bundle.IIFVersion != null) ? Bundle.IIFVersion.ToString() : "not found";

            Log.WriteLine("Software version:  " + bundleVer);
            Log.WriteLine("Installer version: " + installerVer);
        }

        #endregion

        #region InitializeSettings

        /// <summary>
        /// Must run before anything reads CommandSettings: RunSetup, the concurrency lock,
        /// FilterExitCode and every phase callback.
        /// </summary>
        protected virtual void InitializeSettings()
        {
            CommandSettings = new CommandSettings();
            CommandSettings.Initialize(this);
        }

        #endregion

        #region InitializeStringResources

        /// <summary>
        /// Replaces Bundle.Name with the localized product name when a string exists for the
        /// bundle's resource id. Otherwise the existing name is kept. InitializeWizard later copies
        /// it into the window title.
        /// </summary>
        protected virtual void InitializeStringResources()
        {
            string localizedProductName = ResourceStrings.GetString(Bundle.ResourceId_ProductName);
            
            if (localizedProductName != null)
            {
                Bundle.Name = localizedProductName;
            }
        }

        #endregion


        #endregion


        #region Run

        /// <summary>
        /// Entry point called by the engine. The order of the four setup calls matters, because
        /// each depends on state set by the previous one. Setup runs between entering and leaving
        /// the concurrency lock, and the call ends with Engine.Quit(Result) on every path,
        /// including failures.
        /// </summary>
        protected override void Run()
        {
            try
            {
                EnsureResourcesExist();
                LogInformation();
                InitializeSettings();
                InitializeStringResources();

                // The inner finally releases the mutexes even when RunSetup throws, and it runs
                // before the outer catch blocks below.
                try
                {
                    // A timeout or a held mutex raises Win32Exception 1618 here, so RunSetup never
                    // starts and the outer Win32 catch handles it.
                    EnterConcurrencyLock();
                    RunSetup();
                }
                finally
                {
                    LeaveConcurrencyLock();
                }
            }
            catch (Win32Exception ex)
            {
                // the exception has proper Win32 error code, and can be directly communicated to the caller.
                Log.WriteException(ex);
                // The native code becomes the exit code. With MUP behavior, codes outside
                // MupMappableExitCodes become 1603.
                Result = FilterExitCode(ex.NativeErrorCode);

                try
                {
                    // hard error can prevent the main UI view of the application from being displayed, so default to an error dialog.
                    RunToError(ex.NativeErrorCode);
                }
                catch 
                {
                    // Any additional errors encountered within the hard error handler are
                    // swallowed.  They should not impact the return code of the process.
                }
            }
            catch (Exception ex)
            {
                // A non-Win32 failure gets no error UI, only a log entry and the default code.
                Log.WriteException(ex);

                // Any unexpected errors at this early stage should result in the default setup error
                // code being returned.
                Result = DefaultSetupErrorCode;
            }

            // Result may have been set long after Run started, by IndicateError,
            // OnWizardCancelled, OnApplyComplete or GetMoreErrorInformation, while the dispatcher
            // loop was running.
            Log.WriteLine("ResultCode={0}", Result);
            Engine.Quit(Result);
        }

        /// <summary>
        /// Builds the UI, starts the first engine phase and then blocks in the dispatcher loop; the
        /// rest of setup continues through engine callbacks. With Display.None no window is
        /// created, so only the engine callbacks drive progress.
        /// </summary>
        protected virtual void RunSetup()
        {
            // Resuming with a reboot still pending is refused for actions that change the system.
            // The Win32Exception(350) reaches Run's catch, which sets the exit code and shows an
            // ErrorView in full UI.
            if (Command.Resume == ResumeType.RebootPending && CommandSettings.Action.HasBehavior(IIFActionBehavior.SystemChanges))
            {
                const int ERROR_FAIL_NOACTION_REBOOT = 350;

                throw new Win32Exception(ERROR_FAIL_NOACTION_REBOOT);
            }

            if (CommandSettings.Display > Display.None)
            {
                // The wizard must exist, with its pre-detect views added, before NextView shows
                // the first page and the MainView is built around it.
                InitializeWizard();
                InitializeWizardViews_Immediate();
                // Moves to the first added view, such as the DetectProgressView when detection
                // starts immediately.
                Wizard.NextView();
                Window = new Views.MainView(Wizard);
                Window.Show();

                // NoInstall also shows the NoInstallView next to the main window and gives it
                // focus.
                if (CommandSettings.Action == IIFAction.NoInstall)
                {
                    Wizard.NoInstallView.Show();
                    Wizard.NoInstallView.Focus();
                }
            }

            // Detection takes precedence over extraction. Extract is only started when no detect
            // phase is required, and when neither is required only the UI runs.
            var detectPhaseRequired = CommandSettings.Action.IsDetectPhaseRequired();
            var extractPhaseRequired = CommandSettings.Action.IsExtractPhaseRequired();

            if (detectPhaseRequired)
            {
                // When detection is delayed for this bundle, Detect is not called here, and
                // RunSetup goes straight to the dispatcher loop.
                var detectPhaseDelayed = CommandSettings.Action.IsDetectPhaseDelayed(Bundle);

                if (!detectPhaseDelayed)
                {
                    Detect();
                }
            }
            else if (extractPhaseRequired)
            {
                Extract();
            }

            // Blocks this thread until the dispatcher is shut down. Engine callbacks and UI events
            // run while it waits, and control then returns to Run, which releases the lock and
            // quits.
            Dispatcher.Run();
        }

        /// <summary>
        /// Fallback UI for errors caught in Run. It only shows a standalone ErrorView in full
        /// display outside NoInstall, on a newly built wizard, and runs its own dispatcher loop
        /// until that window goes away. In other modes it returns immediately and Run quits with
        /// the filtered code.
        /// </summary>
        protected virtual void RunToError(int errorCode)
        {
            if (CommandSettings.Display == Display.Full && CommandSettings.Action != IIFAction.NoInstall)
            {
                InitializeWizard();
                Window = new Views.MainView(Wizard);
                Wizard.Interrupt(new Views.ErrorView(errorCode));
                Window.Show();

                // Block the current thread during the non-main UI thread.
                Dispatcher.Run();
            }
        }

        /// <summary>
        /// Creates a new wizard each time it is called. Close and cancel both route to the window,
        /// and cancel also sets exit code 1602. The title needs InitializeStringResources to have
        /// run first.
        /// </summary>
        protected virtual void InitializeWizard()
        {
            Wizard = new Wizard();
            Wizard.WizardClosed += (s, e) => OnWizardClosed();
            Wizard.WizardCancelled += (s, e) => OnWizardCancelled();
            Wizard.Title = Bundle.Name;
        }

        /// <summary>
        /// Adds the views that can be known before detection; plan-dependent views are appended
        /// later by InitializeWizardViews_PlanComplete. Views are shown in the order they are
        /// added, so the detect progress page comes first when detection runs immediately.
        /// </summary>
        protected virtual void InitializeWizardViews_Immediate()
        {
            if (CommandSettings.Action.IsDetectPhaseRequired())
            {
                var detectPhaseDelayed = CommandSettings.Action.IsDetectPhaseDelayed(Bundle);

                if (!detectPhaseDelayed)
                {
                    Wizard.AddView(new Views.DetectProgressView());
                }
            }

            switch (CommandSettings.Action)
            {
                case IIFAction.Help:
                    Wizard.AddView(new Views.HelpView());
                    break;

                case IIFAction.About:
                    Wizard.AddView(new Views.AboutView());
                    break;
                
                case IIFAction.NoInstall:
                    InitializeWizardViews_NoInstall();
                    break;

                // Every extraction variant uses the same progress page; which engine call is made
                // is decided later in Extract(IIFAction).
                case IIFAction.Extract:
                case IIFAction.ExtractInf:
                case IIFAction.ExtractMup:
                    Wizard.AddView(new Views.ExtractProgressView());
                    break;


                // Install occurs before Detect, and so will never see IsAlreadyInstalled == true, unless Repairable is set to false.
                case IIFAction.Install:

                    // The Modify, Repair and Uninstall choice is only offered in full display. Its
                    // callback, OnSidegradeActionSelected, replaces the action and starts
                    // detection again.
                    if (Bundle.IsAlreadyInstalled && CommandSettings.Display == Display.Full)
                    {
                        // go ahead and prepare UI for selecting among Modify, Repair, Uninstall
                        Wizard.AddView(
                            new Views.SelectActionView(OnSidegradeActionSelected) {
                                IsModifyEnabled = Bundle.CommonUI_SelectAction_Modify,
                                IsRepairEnabled = Bundle.CommonUI_SelectAction_Repair,
                                IsUninstallEnabled = Bundle.CommonUI_SelectAction_Uninstall
                            });
                    }
                    break;
            }
        }

        /// <summary>
        /// Appends the views that follow a successful first plan, through the dispatcher because it
        /// is called from the OnPlanComplete engine callback. In full display, Install and Modify
        /// end with a ConfirmationView that replans before applying. Repair and Uninstall apply
        /// straight from the IntroView. Every listed action gets an ApplyProgressView, even without
        /// full display; any other action gets nothing here.
        /// </summary>
        protected virtual void InitializeWizardViews_PlanComplete()
        {
            Dispatcher.CheckAndInvoke(() =>
            {
                switch (CommandSettings.Action)
                {
                    case IIFAction.Install:
                        if (CommandSettings.Display == Display.Full)
                        {
                            // The optional pages each depend on a CommonUI_ flag of the bundle, so
                            // a bundle can drop license, readme, destination or feature pages.
                            Wizard.AddView(new Views.IntroView());

                            if (Bundle.CommonUI_License)
                            {
                                Wizard.AddView(new Views.LicenseView());
                            }

                            if (Bundle.CommonUI_Readme)
                            {
                                Wizard.AddView(new Views.ReadmeView());
                            }

                            if (Bundle.CommonUI_Destination)
                            {
                                Wizard.AddView(new Views.DestinationView());
                            }

                            if (Bundle.CommonUI_FeatureTree)
                            {
                                Wizard.AddView(new Views.FeatureTreeView(Bundle.Packages));
                            }

                            // Confirming runs ReplanAndApply instead of Apply, because pages such
                            // as DestinationView and FeatureTreeView may have changed the
                            // requested states after the first plan pass.
                            Wizard.AddView(new Views.ConfirmationView() { NextAction = ReplanAndApply, NextActionRequiresElevation = true, NextActionText = Resource.Button_Install });
                        }
                        Wizard.AddView(new Views.ApplyProgressView());
                        break;

                    case IIFAction.Modify:
                        if (CommandSettings.Display == Display.Full)
                        {
                            Wizard.AddView(new Views.IntroView());

                            if (Bundle.CommonUI_FeatureTree)
                            {
                                Wizard.AddView(new Views.FeatureTreeView(Bundle.Packages));                            
                            }
                            
                            Wizard.AddView(new Views.ConfirmationView() { NextAction = ReplanAndApply, NextActionRequiresElevation = true, NextActionText = Resource.Button_Modify });
                        }
                        Wizard.AddView(new Views.ApplyProgressView());
                        break;

                    case IIFAction.Repair:
                        if (CommandSettings.Display == Display.Full)
                        {
                            // Repair has no selection pages, so the first pass's plan is applied
                            // as is, without replanning.
                            Wizard.AddView(new Views.IntroView() { NextAction = Apply, NextActionRequiresElevation = true, NextActionText = Resource.Button_Repair });
                        }
                        Wizard.AddView(new Views.ApplyProgressView());
                        break;

                    case IIFAction.Uninstall:
                        if (CommandSettings.Display == Display.Full)
                        {
                            // Uninstall likewise applies the first pass's plan directly from its
                            // intro page.
                            Wizard.AddView(new Views.IntroView() { NextAction = Apply, NextActionRequiresElevation = true, NextActionText = Resource.Button_Uninstall });
                        }
                        Wizard.AddView(new Views.ApplyProgressView());
                        break;
                }
            });
        }

        /// <summary>
        /// Registers one instance of each view type, the per-action intro and finish pages, and
        /// error views, together with a NoInstallView. Nothing is installed in this mode. The two
        /// error helpers at the end add one ErrorView per known error message.
        /// </summary>
        protected virtual void InitializeWizardViews_NoInstall()
        {
            Wizard.NoInstallView = new Views.NoInstallView();
            Wizard.AddView(new Views.HelpView());
            Wizard.AddView(new Views.DetectProgressView());
            Wizard.AddView(new Views.DowngradePromptView());
            Wizard.AddView(new Views.SelectActionView());
            Wizard.AddView(new Views.IntroView(IIFAction.Install));
            Wizard.AddView(new Views.IntroView(IIFAction.Uninstall));
            Wizard.AddView(new Views.IntroView(IIFAction.Modify));
            Wizard.AddView(new Views.IntroView(IIFAction.Repair));
            Wizard.AddView(new Views.LicenseView());
            Wizard.AddView(new Views.ReadmeView());
            Wizard.AddView(new Views.DestinationView());
            Wizard.AddView(new Views.FeatureTreeView(Bundle.Packages));
            Wizard.AddView(new Views.ApplyProgressView());
            Wizard.AddView(new Views.FinishView(IIFAction.Install));
            Wizard.AddView(new Views.FinishView(IIFAction.Uninstall));
            Wizard.AddView(new Views.FinishView(IIFAction.Modify));
            Wizard.AddView(new Views.FinishView(IIFAction.Repair));
            Wizard.AddView(new Views.RestartView());
            Wizard.AddView(new Views.ExtractProgressView());
            Wizard.AddView(new Views.FinishView(IIFAction.Extract));
            Wizard.AddView(new Views.CancelSetupView());

            InitializeWizardViews_NoInstall_ErrorMessages();
            InitializeWizardViews_NoInstall_ErrorMessages_FromOS();
        }

        /// <summary>
        /// Adds an ErrorView for each resource key of the form "ErrorMessage_&lt;int&gt;". For
        /// example, "ErrorMessage_1618" gives ErrorView(1618), while a key whose suffix is not an
        /// integer is skipped.
        /// </summary>
        protected virtual void InitializeWizardViews_NoInstall_ErrorMessages()
        {
            const string indicator = "ErrorMessage_";
            var errorMessageResourceNames =
                ResourceStrings.FindStringsByKey(key => key.StartsWith(indicator)).Keys;

            int errorCode;
            foreach (var errorMessageResourceName in errorMessageResourceNames)
            {
                // Substring removes the indicator's length, so only the text after "ErrorMessage_"
                // is parsed.
                if (int.TryParse(errorMessageResourceName.Substring(indicator.Length), out errorCode))
                {
                    Wizard.AddView(new Views.ErrorView(errorCode));
                }
            }
        }

        /// <summary>
        /// For a fixed list of codes, adds an ErrorView only when no resource message exists for
        /// that code. Such views are labelled as using message text from the OS, and codes that
        /// have a resource string are already covered by the previous method.
        /// </summary>
        protected virtual void InitializeWizardViews_NoInstall_ErrorMessages_FromOS()
        {
            List<int> errorCodes = new List<int>() { 2, 16, 87, int.MaxValue };
            foreach (var errorCode in errorCodes)
            {
                string errorMessageResourceName = "ErrorMessage_" + errorCode;
                var errorMessageResources = ResourceStrings.FindStringsByKey(key => key == errorMessageResourceName);
                
                // FindStringsByKey with an exact-match predicate returns nothing when the resource
                // is absent; that is the only case in which a view is added.
                if (!errorMessageResources.Any())
                {
                    Views.ErrorView ev = new Views.ErrorView(errorCode);
                    ev.NoInstallViewName = "Error (message text from OS): " + errorCode;
                    Wizard.AddView(ev);
                }
            }
        }

        /// <summary>
        /// Closing the wizard closes the main window and leaves Result unchanged.
        /// </summary>
        protected virtual void OnWizardClosed()
        {
            Window.Close();
        }

        /// <summary>
        /// User cancellation always reports 1602, the same code IsCancelled treats as cancellation
        /// from the engine.
        /// </summary>
        protected virtual void OnWizardCancelled()
        {
            Result = 1602;
            Window.Close();
        }

        #endregion


        #region Detect

        /// <summary>
        /// Starts engine detection. Results arrive through the OnDetect callbacks below and end in
        /// OnDetectComplete, which decides whether to plan.
        /// </summary>
        protected virtual void Detect()
        {
            Log.WriteLine("Beginning 'Detect' phase.");
            Engine.Detect();
        }

        /// <summary>
        /// Handles each related bundle found during detection. For upgrade relations it records the
        /// installed version. A Downgrade marks the bundle as a downgrade and queues removal, and
        /// an operation of None also queues removal. A bundle variable named
        /// "IIFRelatedBundle_&lt;tag&gt;" can then impose a different behavior. A pending reboot of
        /// the related product is checked on every call.
        /// </summary>
        protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
        {
            var operationResourceName = "IIFRelatedBundle_" + args.BundleTag;
            var operation = Bundle.GetStringOrNull(operationResourceName);

            Log.WriteLine("          Tag: " + args.BundleTag);
            Log.WriteLine("    Operation: " + args.Operation);
            Log.WriteLine("Operation var: " + (operation ?? "<null>"));

            if (args.RelationType == RelationType.Upgrade)
            {
                // For upgrade relations the version is overwritten on each call, so the last
                // related bundle reported wins.
                Bundle.InstalledVersion = args.Version;

                if (args.Operation == RelatedOperation.Downgrade)
                {
                    BundlesToForceRemoval.Add(args.ProductCode);
                    Bundle.IsDowngrade = true;
                }
                else if (args.Operation == RelatedOperation.None)
                {
                    BundlesToForceRemoval.Add(args.ProductCode);
                }
            }

            if (operation != null)
            {
                // The variable's text is parsed without regard to case, so "majorupgrade" becomes
                // MajorUpgrade. Text that names no RelatedOperation member makes Enum.Parse throw
                // out of this callback.
                OnDetectRelatedBundleBehavior(args, (RelatedOperation)Enum.Parse(typeof(RelatedOperation), operation, true));
            }

            OnDetectRelatedBundleRequiresRestart(args);

            base.OnDetectRelatedBundle(args);
        }

        /// <summary>
        /// Applies a bundle-variable override to a related bundle. MajorUpgrade queues the bundle
        /// for removal in planning, and Downgrade marks the current bundle as a downgrade. Any
        /// other operation throws NotImplementedException.
        /// </summary>
        protected virtual void OnDetectRelatedBundleBehavior(DetectRelatedBundleEventArgs args, RelatedOperation behaviorOperation)
        {
            if (behaviorOperation == RelatedOperation.MajorUpgrade)
            {
                BundlesToForceRemoval.Add(args.ProductCode);
                Log.WriteLine("    The detected related bundle will be removed.");
            }
            else if (behaviorOperation == RelatedOperation.Downgrade)
            {
                Bundle.IsDowngrade = true;
                Log.WriteLine("    The current bundle will be treated as a downgrade to the detected related bundle.");
            }
            else
            {
                throw new NotImplementedException("    The related bundle operation is not supported: " + behaviorOperation);
            }
        }

        /// <summary>
        /// Marks a restart conflict when an HKLM Uninstall subkey named
        /// "&lt;ProductCode&gt;.RebootRequired" exists. Only the key's presence is checked and no
        /// values are read. OnDetectComplete then reports error 350 instead of planning.
        /// </summary>
        protected virtual void OnDetectRelatedBundleRequiresRestart(DetectRelatedBundleEventArgs args)
        {
            var rebootRequiredKey = String.Format(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\{0}.RebootRequired", args.ProductCode);
            using (var rebootRequired = Registry.LocalMachine.OpenSubKey(rebootRequiredKey))
            {
                if (rebootRequired != null)
                {
                    Log.WriteLine("Restart conflict detected: " + args.ProductCode);
                    Bundle.RestartConflict = true;
                }
            }
        }

        /// <summary>
        /// The base handler runs first, then the local logic that chooses the next phase.
        /// </summary>
        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            base.OnDetectComplete(args);
            OnDetectComplete(args.Status);
        }

        /// <summary>
        /// Related MSI packages only fill InstalledVersion when no version has been recorded yet.
        /// Upgrade-related bundles, by contrast, overwrite it.
        /// </summary>
        protected override void OnDetectRelatedMsiPackage(DetectRelatedMsiPackageEventArgs args)
        {
            base.OnDetectRelatedMsiPackage(args);

            Log.WriteLine("     PackageId: " + args.PackageId);

            if (args.Operation == RelatedOperation.MajorUpgrade)
            {
                if (Bundle.InstalledVersion == null)
                {
                    Bundle.InstalledVersion = args.Version;
                }
            }
            else if (args.Operation == RelatedOperation.Downgrade)
            {
                if (Bundle.InstalledVersion == null)
                {
                    Bundle.InstalledVersion = args.Version;
                }

                // Any related package reported as a downgrade marks the whole bundle as a
                // downgrade, which OnPlanComplete checks for Install.
                Bundle.IsDowngrade = true;
            }
        }

        /// <summary>
        /// Chooses the step after detection. A restart conflict takes precedence over the status. A
        /// successful status leads to Plan when the action needs one, and otherwise only advances
        /// the wizard in UI modes. A failure passes the raw status to IndicateError.
        /// </summary>
        protected virtual void OnDetectComplete(int status)
        {
            if (Bundle.RestartConflict)
            {
                IndicateError(350);
            }
            else if (HResult.Succeeded(status))
            {
                var planPhaseRequired = CommandSettings.Action.IsPlanPhaseRequired();

                if (planPhaseRequired)
                {
                    Plan();
                }
                else
                {
                    if (CommandSettings.Display > Display.None)
                    {
                        // Without a plan phase and with Display.None, nothing further is started
                        // here.
                        Dispatcher.CheckAndInvoke(Wizard.NextView);
                    }
                }                
            }
            else
            {
                IndicateError(status);
            }
        }

        /// <summary>
        /// Each detected package gets a new Package entry, which replaces any entry with the same
        /// id, such as one from an earlier Detect started by OnSidegradeActionSelected.
        /// </summary>
        protected override void OnDetectPackageBegin(DetectPackageBeginEventArgs args)
        {
            Dispatcher.CheckAndInvoke(() => 
            {
                Bundle.Packages[args.PackageId] = new Package(args.PackageId, Bundle);
            });
            base.OnDetectPackageBegin(args);
        }

        /// <summary>
        /// Looks up the package added in OnDetectPackageBegin, so package-begin must precede the
        /// package's feature callbacks.
        /// </summary>
        protected override void OnDetectMsiFeature(DetectMsiFeatureEventArgs args)
        {
            Dispatcher.CheckAndInvoke(() => 
            {
                var package = Bundle.Packages[args.PackageId];
                package.Features[args.FeatureId] = new Feature(args.FeatureId, args.State, package, Bundle);
            });
            base.OnDetectMsiFeature(args);
        }

        /// <summary>
        /// Only calls the base implementation.
        /// </summary>
        protected override void OnDetectUpdateComplete(DetectUpdateCompleteEventArgs args)
        {
            base.OnDetectUpdateComplete(args);
        }

        /// <summary>
        /// The detected state is stored on the package; OnPlanPackageBegin later compares it with
        /// PackageState.Absent for repairs.
        /// </summary>
        protected override void OnDetectPackageComplete(DetectPackageCompleteEventArgs args)
        {
            Dispatcher.CheckAndInvoke(() => 
            {
                Bundle.Packages[args.PackageId].State = args.State;
            });

            base.OnDetectPackageComplete(args);
        }

        #endregion

        #region Detect Support Methods

        #region IndicateError

        /// <summary>
        /// Common error path. It stores the code unfiltered as Result and logs it as a
        /// Win32Exception. Full display replaces the current page with an ErrorView, and the
        /// dispatcher keeps running until the user closes it. Passive display closes the window,
        /// and Display.None shuts the dispatcher down, which releases the block in RunSetup.
        /// </summary>
        protected virtual void IndicateError(int errorCode)
        {
            Result = errorCode;
            Log.WriteException(new Win32Exception(errorCode));

            switch (CommandSettings.Display)
            {
                case Display.Full:
                    Dispatcher.CheckAndInvoke(()=> 
                        Wizard.Interrupt(new Views.ErrorView(errorCode)));
                    break;
                
                case Display.Passive:
                    Dispatcher.CheckAndInvoke(Window.Close);
                    break;
                
                default:
                    Dispatcher.InvokeShutdown();
                    break;
            }
        }

        #endregion

        #region Error Handling

        /// <summary>
        /// The base handler runs first; GetMoreErrorInformation may then replace args.Result or
        /// record an exit code.
        /// </summary>
        protected override void OnError(ErrorEventArgs args)
        {
            base.OnError(args);
            GetMoreErrorInformation(args);
        }

        /// <summary>
        /// Checks an engine error against four cases in order: an override-prefixed message,
        /// custom-action error data, a cancellation code, then a modal prompt in full display. The
        /// first three set both OverrideError and Result so that OnApplyComplete reports that code.
        /// The engine progress mutex is held throughout, so these checks are serialized with other
        /// code that takes it.
        /// </summary>
        private void GetMoreErrorInformation(ErrorEventArgs args)
        {
            lock (Engine.GetProgressMutex())
            {
                int errorCode = 0;

                if (TryGetIIFOverrideError(args.ErrorMessage, out errorCode))
                {
                    OverrideError = Result = errorCode;
                }
                else if (CustomActionProperties.IsIIFCustomActionError(args.Data, ref errorCode))
                {
                    OverrideError = Result = errorCode;
                }
                else if (IsCancelled(args.ErrorCode))
                {
                    // A cancellation code is answered with Cancel, and the code itself becomes the
                    // final exit code.
                    args.Result = BurnResult.Cancel;
                    OverrideError = Result = args.ErrorCode;
                }
                else if (CommandSettings.Display == Display.Full && Views.ModalInputView.IsRequired(args))
                {
                    Views.ModalInputView modalInput = null;

                    Dispatcher.CheckAndInvoke(() =>
                    {
                        modalInput = new Views.ModalInputView(args);
                        Wizard.Interrupt(modalInput);
                    });

                    // The user's answer replaces args.Result only when it is above None; otherwise
                    // the engine's default response stands.
                    var inputResult = modalInput.GetResult();

                    if (inputResult > BurnResult.None)
                    {
                        args.Result = inputResult;
                    }

                    // Once answered, the wizard goes back from the modal page to the page that was
                    // showing before.
                    Dispatcher.CheckAndInvoke(Wizard.PreviousView);
                }
            }
        }

        /// <summary>
        /// 1602 and 1223 are the only codes treated as cancellation here.
        /// </summary>
        private bool IsCancelled(int error)
        {
            return error == 1602 || error == 1223;
        }

        /// <summary>
        /// Example: "IIFErrorOverride_1618" returns true with 1618. "IIFErrorOverride_abc", a
        /// message without the prefix, and null all return false with errorCode set to 0.
        /// </summary>
        private bool TryGetIIFOverrideError(string errorMessage, out int errorCode)
        {
            if (errorMessage != null && errorMessage.StartsWith(ErrorOverrideIndicator))
            {
                errorMessage = errorMessage.Substring(ErrorOverrideIndicator.Length);

                if (int.TryParse(errorMessage, out errorCode))
                {
                    return true;
                }
            }

            errorCode = 0;
            return false;
        }

        #endregion

        #endregion


        #region Apply

        /// <summary>
        /// Starts execution. BUNDLEPROVIDERKEY is set first so the packages can read it during
        /// apply. The window handle is passed to the engine as the parent for its UI. Progress
        /// arrives through the Execute callbacks and ends in OnApplyComplete.
        /// </summary>
        protected virtual void Apply()
        {
            Log.WriteLine("Beginning 'Apply' phase.");
            Bundle.SetString("BUNDLEPROVIDERKEY", Bundle.ProviderKey);
            var handle = Window.GetWindowHandle();
            Log.WriteLine("Window handle: " + handle);
            Engine.Apply(handle);
        }

        #endregion


        #region Apply Support Messages

        /// <summary>
        /// Only calls the base implementation.
        /// </summary>
        protected override void OnResolveSource(ResolveSourceEventArgs args)
        {
            base.OnResolveSource(args);
        }

        /// <summary>
        /// Looks for custom-action info in each MSI message, and only the value 3010 is acted on.
        /// Result is set here, but on success OnApplyComplete resets it to 0. The restart flag then
        /// leads OnApplyComplete_RetainRestartInfo to report 3010 or 1641 again outside full
        /// display.
        /// </summary>
        protected override void OnExecuteMsiMessage(ExecuteMsiMessageEventArgs args)
        {
            int overrideResult = 0;

            if (CustomActionProperties.IsIIFCustomActionInfo(args.Data, ref overrideResult))
            {
                if (overrideResult == 3010)
                {
                    OverrideRebootRequired = true;
                    Result = overrideResult;
                }
            }

            base.OnExecuteMsiMessage(args);
        }

        /// <summary>
        /// Records each package's success on the package and on all of its features. Packages that
        /// were never detected are ignored, so ids the dictionary lacks cause no lookup.
        /// </summary>
        protected override void OnExecutePackageComplete(ExecutePackageCompleteEventArgs args)
        {
            Dispatcher.CheckAndInvoke(()=> 
                {
                    if (Bundle.Packages.ContainsKey(args.PackageId))
                    {
                        var pkg = Bundle.Packages[args.PackageId];
                        var succeeded = HResult.Succeeded(args.Status);

                        pkg.CompletedSuccessfully = succeeded;
                        
                        if (pkg.Features.Any())
                        {
                            foreach (var feature in pkg.Features.Values)
                            {
                                feature.CompletedSuccessfully = succeeded;
                            }
                        }                        
                    }                    
                });

            base.OnExecutePackageComplete(args);
        }

        /// <summary>
        /// The base handler runs first, then the local logic for the final result.
        /// </summary>
        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            base.OnApplyComplete(args);
            OnApplyComplete(args.Status, args.Restart);
        }

        /// <summary>
        /// Finishes the apply phase. The error code is OverrideError when set; otherwise it is the
        /// low 16 bits of the status, so an HRESULT of 0x80070643 gives 0x643, which is 1603. A
        /// non-zero code goes to IndicateError. On success, full display with confirmation shows a
        /// restart or finish page; otherwise it launches the approved exe when configured, or shuts
        /// down.
        /// </summary>
        private void OnApplyComplete(int status, ApplyRestart restart)
        {
            var errorCode = (OverrideError != null) ? (int)OverrideError : (status & 0x0000FFFF);

            if (errorCode != 0)
            {
                IndicateError(errorCode);
            }
            else
            {
                // Success resets Result to 0 even if an MSI message set it earlier; the restart
                // helper below may then raise it again.
                Result = errorCode;
                OnApplyComplete_RetainRestartInfo(ref restart);

                if (CommandSettings.Display == Display.Full && CommandSettings.Action.ConfirmCompletion())
                {
                    // BeginInvoke queues the navigation and does not wait for it, so this engine
                    // callback returns at once.
                    Dispatcher.CheckAndBeginInvoke(()=>
                    {
                        if (restart != ApplyRestart.None)
                        {
                            Wizard.NextView(new Views.RestartView());
                        }
                        else
                        {
                            Wizard.NextView(new Views.FinishView());
                        }
                    });
                }
                else if (Bundle.LaunchApplication)
                {
                    LaunchApprovedExe();
                }
                else
                {
                    ShutdownDispatcher();
                }
            } 
        }

        /// <summary>
        /// Updates the restart value and the exit code. An override flag raises restart to at least
        /// RestartRequired, because the enum order is compared. Outside full display, any restart
        /// sets Result to 1641 when the Restart setting is Always or Automatic, and to 3010
        /// otherwise. In full display Result stays 0 and the RestartView is shown instead.
        /// </summary>
        private void OnApplyComplete_RetainRestartInfo(ref ApplyRestart restart)
        {
            if (OverrideRebootRequired && restart < ApplyRestart.RestartRequired)
            {
                restart = ApplyRestart.RestartRequired;
            }

            if (restart != ApplyRestart.None && CommandSettings.Display != Display.Full)
            {
                if (CommandSettings.Restart == Restart.Always || CommandSettings.Restart == Restart.Automatic)
                {
                    Result = 1641;
                }
                else
                {
                    Result = 3010;
                }
            }
        }

        #endregion

        #region Extract

        /// <summary>
        /// Extracts using the action from the command settings.
        /// </summary>
        protected virtual void Extract()
        {
            Extract(CommandSettings.Action);
        }

        /// <summary>
        /// Starts the engine's asynchronous extraction that matches the action, into
        /// CommandSettings.ExtractPath. An action that is not an extract variant is only logged and
        /// nothing is started.
        /// </summary>
        protected virtual void Extract(IIFAction action)
        {
            Log.WriteLine("Beginning 'Extract' phase.");

            if (action == IIFAction.Extract)
            {
                Engine.ExtractAsync(CommandSettings.ExtractPath);
            }
            else if (action == IIFAction.ExtractInf)
            {
                Engine.ExtractInfAsync(CommandSettings.ExtractPath);
            }
            else if (action == IIFAction.ExtractMup)
            {
                Engine.ExtractMupAsync(CommandSettings.ExtractPath);
            }
            else
            {
                Log.WriteException("Extraction called for incorrect run mode: " + action);
            }
        }

        #endregion

        #region Extract Support Methods

        /// <summary>
        /// The base handler runs first, then the local completion logic.
        /// </summary>
        protected override void OnExtractComplete(ExtractCompleteEventArgs args)
        {
            base.OnExtractComplete(args);
            OnExtractComplete(args.Status);
        }

        /// <summary>
        /// Handles the end of extraction. In full display, success with confirmation shows a
        /// FinishView and failure goes to IndicateError. Passive display closes the window and
        /// Display.None shuts down; in those modes the status is not examined and Result is not
        /// changed here.
        /// </summary>
        private void OnExtractComplete(int status)
        {
            switch (CommandSettings.Display)
            {
                case Display.Full:
                    if (status == 0)
                    {
                        if (CommandSettings.Action.ConfirmCompletion())
                        {
                            Dispatcher.CheckAndBeginInvoke(()=> 
                                Wizard.NextView(new Views.FinishView()));                            
                        }
                    }
                    else
                    {
                        IndicateError(status);
                    }
                    break;
                
                case Display.Passive:
                    Dispatcher.CheckAndBeginInvoke(Window.Close);
                    break;
                
                default:
                    Dispatcher.InvokeShutdown();
                    break;
            }
        }

        #endregion


        #region Plan

        /// <summary>
        /// Asks the engine to plan for the launch action matching the current action. The OnPlan
        /// callbacks below adjust the requested states, and OnPlanComplete then decides what
        /// follows.
        /// </summary>
        protected virtual void Plan()
        {
            Engine.Plan(CommandSettings.Action.ToLaunchAction());
        }
        
        /// <summary>
        /// The flag must be set before Plan, so every plan callback of this pass reuses the stored
        /// BARequested states. It stays true for the rest of the run, so each later pass also ends
        /// in Apply.
        /// </summary>
        protected virtual void ReplanAndApply()
        {
            Replanning = true;
            Plan();
        }

        #endregion

        #region Plan Support Methods

        /// <summary>
        /// Only requests of None are changed, so a related bundle the engine already plans to act
        /// on keeps its state. Matches against BundlesToForceRemoval ignore case.
        /// </summary>
        protected override void OnPlanRelatedBundle(PlanRelatedBundleEventArgs args)
        {
            if (args.State == RequestState.None)
            {
                if (BundlesToForceRemoval.Any(id => id.Equals(args.BundleId, StringComparison.OrdinalIgnoreCase)))
                {
                    Log.WriteLine("Planning related bundle for uninstall. BundleId: '{0}' State: '{1}' Result: '{2}'", args.BundleId, args.State, args.Result);
                    args.State = RequestState.Absent;
                }
            }
            base.OnPlanRelatedBundle(args);
        }

        /// <summary>
        /// First pass: records the engine's default. It turns a repair of a package detected as
        /// Absent into Absent, then either forces a preplanned BARequested or stores the engine's
        /// choice as BARequested. Later passes: the stored BARequested, possibly changed by the UI
        /// pages, always replaces the engine's state.
        /// </summary>
        protected override void OnPlanPackageBegin(PlanPackageBeginEventArgs args)
        {
            var package = Bundle.Packages[args.PackageId];

            if (!Replanning)
            {
                // The first time through, we may have to override the planned action.
                package.DefaultRequested = args.State;

                // The repair adjustment runs before BARequested is recorded, so a package that is
                // not present is stored as Absent as well, and it stays absent on replans.
                if (CommandSettings.Action == IIFAction.Repair && args.State == RequestState.Repair && package.State == PackageState.Absent)
                {
                    args.State = RequestState.Absent;
                }

                if (package.BARequestedIsPreplanned)
                {
                    // If we wanted the package pre-planned, grab it, even if it differs from what Engine wanted.
                    args.State = package.BARequested;
                }
                else
                {
                    // Otherwise, record Engine's plan as the BA's request (for things like History pages).
                    package.BARequested = args.State;
                }
            }
            else
            {
                // On the second and subsequent passes, we should (as long as nothing went wrong) have the
                // default properties set to the state we requested in the first pass.
                // We want to override Engine's new default as long as nothing changed (e.g. the package was
                // pre-planned).
                args.State = package.BARequested;
            }

            base.OnPlanPackageBegin(args);
        }

        /// <summary>
        /// Uses the same pass logic as packages, for each MSI feature. On the first pass an Unknown
        /// feature state becomes Local for Install and Absent for Uninstall; for other actions it
        /// stays Unknown. The resulting state is stored as BARequested for the UI and for later
        /// passes.
        /// </summary>
        protected override void OnPlanMsiFeature(PlanMsiFeatureEventArgs args)
        {
            var feature = Bundle.Packages[args.PackageId].Features[args.FeatureId];

            if (!Replanning)
            {
                feature.DefaultRequested = args.State;

                if (feature.BARequestedIsPreplanned)
                {
                    args.State = feature.BARequested;
                }
                else
                {
                    if (args.State == FeatureState.Unknown)
                    {
                        if (CommandSettings.Action == IIFAction.Install)
                        {
                            args.State = FeatureState.Local;
                        }
                        else if (CommandSettings.Action == IIFAction.Uninstall)
                        {
                            args.State = FeatureState.Absent;
                        }
                    }

                    feature.BARequested = args.State;
                }
            }
            else
            {
                args.State = feature.BARequested;
            }

            base.OnPlanMsiFeature(args);
        }

        /// <summary>
        /// Execute and Rollback actions are recorded on the first pass only; replans leave them as
        /// they were.
        /// </summary>
        protected override void OnPlanPackageComplete(PlanPackageCompleteEventArgs args)
        {
            if (!Replanning)
            {
                var package = Bundle.Packages[args.PackageId];

                package.Execute = args.Execute;
                package.Rollback = args.Rollback;
            }

            base.OnPlanPackageComplete(args);
        }

        /// <summary>
        /// The base handler runs first, then the local logic that chooses the next step.
        /// </summary>
        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            base.OnPlanComplete(args);
            OnPlanComplete(args.Status);
        }

        /// <summary>
        /// A successful replan goes straight to Apply when the action has an apply phase. A
        /// successful first pass adds the plan-dependent views, refuses an unforced Install
        /// downgrade, and moves the wizard on. Passive and silent runs apply immediately; full
        /// display waits for the user to confirm. A failed plan goes to IndicateError.
        /// </summary>
        private void OnPlanComplete(int status)
        {
            if (HResult.Succeeded(status))
            {
                if (Replanning)
                {
                    var applyPhaseRequired = CommandSettings.Action.IsApplyPhaseRequired();
                    
                    if (applyPhaseRequired)
                    {
                        Apply();
                    }
                }
                else
                {
                    if (CommandSettings.Display > Display.None)
                    {
                        InitializeWizardViews_PlanComplete();
                    }

                    if (CommandSettings.Action == IIFAction.Install
                        && Bundle.IsDowngrade && !CommandSettings.ForceDowngrade)
                    {
                        IndicateDowngradeConflict();                        
                    }
                    else
                    {
                        if (CommandSettings.Display > Display.None)
                        {
                            Dispatcher.CheckAndInvoke(Wizard.NextView);                         
                        }

                        // Display values are compared by order, so this covers Passive and None.
                        // Those runs never replan, because they apply the first pass's plan. An
                        // action with no apply phase throws out of this callback.
                        if (CommandSettings.Display < Display.Full)
                        {
                            var applyPhaseRequired = CommandSettings.Action.IsApplyPhaseRequired();

                            if (applyPhaseRequired)
                            {
                                Apply();
                            }
                            else
                            {
                                throw new Exception(string.Format("Invalid action: '{0}'", CommandSettings.Action));
                            }
                        }
                    }
                }
            }
            else
            {
                IndicateError(status);
            }
        }

        /// <summary>
        /// A refused downgrade can be overridden only through the prompt, and only in full display
        /// when the bundle does not forbid downgrades. Every other case ends with
        /// IIFError.DowngradeRefused, which is one of the MUP-mappable codes.
        /// </summary>
        protected virtual void IndicateDowngradeConflict()
        {
            if (CommandSettings.Display == Display.Full && !Bundle.DowngradesForbidden)
            {
                Dispatcher.CheckAndBeginInvoke(()=>
                    Wizard.Interrupt(new Views.DowngradePromptView()));
            }
            else
            {
                Log.WriteException("Downgrade detected in non-interactive mode, and is not forced.");
                IndicateError(IIFError.DowngradeRefused);
            }
        }

        #endregion

        #region Miscellaneous Support Methods

        /// <summary>
        /// Only changes codes when MUP behavior is on. For example, 3010 passes unchanged, while
        /// 1618 is not in the list and becomes 1603. Only Run's Win32Exception catch calls it, so
        /// codes set through IndicateError are not filtered.
        /// </summary>
        protected virtual int FilterExitCode(int exitCode)
        {
            if (CommandSettings.MupBehavior == true)
            {
                if (MupMappableExitCodes.Contains(exitCode))
                {
                    return exitCode;
                }
                else
                {
                    Log.WriteLine("Unsupported exit code for MUP behavior '{0}', defaulting to exit code '{1}'.", exitCode, DefaultSetupErrorCode);
                    return DefaultSetupErrorCode;
                }
            }
            else
            {
                return exitCode;
            }
        }

        /// <summary>
        /// Callback of SelectActionView. It replaces the action and, when the new action needs
        /// detection, adds a DetectProgressView and starts Detect again. The following NextView
        /// shows that view, and detection repopulates Bundle.Packages. Actions that are not
        /// sidegrades throw NotImplementedException.
        /// </summary>
        protected virtual void OnSidegradeActionSelected(IIFAction action)
        {
            if (!action.IsSidegradeAction())
            {
                string message = "The sidegrade action is not supported: " + action;
                throw new NotImplementedException(message);
            }

            this.CommandSettings.Action = action;

            if (CommandSettings.Action.IsDetectPhaseRequired())
            {
                Wizard.AddView(new Views.DetectProgressView());
                Detect();
            }

            Wizard.NextView();
        }

        #endregion


        #region IWorkAlone Interface

        /// <summary>
        /// Asks the engine to launch the bundle's approved exe, with its configured id and
        /// arguments. OnLaunchApprovedExeComplete then shuts down.
        /// </summary>
        public virtual void LaunchApprovedExe()
        {
            Engine.LaunchApprovedExe(Window.GetWindowHandle(), Bundle.LaunchApplicationExeId, Bundle.LaunchApplicationArgs);
        }

        /// <summary>
        /// The base handler runs first; shutdown always follows the launch, whatever its outcome.
        /// </summary>
        protected override void OnLaunchApprovedExeComplete(LaunchApprovedExeCompleteArgs args)
        {
            base.OnLaunchApprovedExeComplete(args);
            ShutdownDispatcher();
        }

        #endregion


        #region Shutdown Management

        /// <summary>
        /// With a window (Passive or Full), closing it is queued on the dispatcher. With
        /// Display.None the dispatcher loop is stopped directly so that RunSetup returns.
        /// </summary>
        private void ShutdownDispatcher()
        {
            if (CommandSettings.Display >= Display.Passive)
            {
                Dispatcher.CheckAndBeginInvoke(Window.Close);
            }
            else
            {
                Dispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Decides whether the engine restarts. In non-full display, Restart.Never suppresses any
        /// restart. Otherwise an exit code of 1641 requests a restart, and an engine restart
        /// request without that code is only logged and left unchanged.
        /// </summary>
        protected override void OnShutdown(ShutdownEventArgs args)
        {
            if (CommandSettings.Restart == Restart.Never && CommandSettings.Display != Display.Full)
            {
                args.Result = BurnResult.None;
            }
            else if (Result == 1641)
            {
                args.Result = BurnResult.Restart;
            }
            else if (args.Result == BurnResult.Restart)
            {
                Log.WriteException(new Exception(" Error: args.Result == Result.Restart && this.Result != Win32Error.RebootInitiated"));
            }
            base.OnShutdown(args);
        }

        #endregion


        #region Concurrency Lock Management

        /// <summary>
        /// Takes the cross-process locks before setup runs, unless this run is an uninstall in the
        /// context of an upgrade; in that case no mutexes are taken. The retrieval mutex serializes
        /// entering and leaving across processes for up to 10 seconds, and a timeout throws
        /// Win32Exception 1618 into Run.
        /// </summary>
        public virtual void EnterConcurrencyLock()
        {
            if (!CommandSettings.Action.IsUninstallInTheContextOfAnUpgrade(Command))
            {
                using (var retrievalMutex = GetMutexRetrievalMutex())
                {
                    if (retrievalMutex.WaitOne(TimeSpan.FromSeconds(10), true))
                    {
                        try
                        {
                            CreateConcurrencyLockMutex();
                        }
                        finally
                        {
                            // Released in finally, so a failure inside CreateConcurrencyLockMutex
                            // does not keep other processes waiting on the retrieval mutex.
                            retrievalMutex.ReleaseMutex();
                        }
                    }
                    else
                    {
                        throw new Win32Exception(1618, "Unable to retrieve mutex retrieval mutex, entering concurrency lock.");
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new handle to a fixed global mutex on every call. It is not owned initially,
        /// so callers must WaitOne before releasing it, and they dispose of it.
        /// </summary>
        protected static Mutex GetMutexRetrievalMutex()
        {
            return new Mutex(initiallyOwned: false, name: @"Global\1AE361AC-6D29-4C31-8353-7E02C901CD8B");
        }

        /// <summary>
        /// Takes the global mutex shared by all these installers without waiting, and throws 1618
        /// when it is held elsewhere. While holding it, it takes each product mutex listed in the
        /// bundle's IIF_ConcurrencyMutex strings. If any entry is "ALL", the global mutex is kept
        /// for the rest of the run, so every other such installer is refused; otherwise it is
        /// released at once and only the product mutexes stay held.
        /// </summary>
        protected virtual void CreateConcurrencyLockMutex()
        {
            // {EABA5729-DAE5-41FE-B7EE-FB2ACF650217}  corresponds with IIF, baselining of all 
            // IIF installers instances into the same mutex to check for running instances.
            const string globalIIFMutexId = @"Global\EABA5729-DAE5-41FE-B7EE-FB2ACF650217";

            Mutex mutex = null;
            bool bPreventDuplicateRegeneration = false;
            try
            {
                mutex = new Mutex(initiallyOwned: true, name: globalIIFMutexId);

                // A zero timeout means the check never blocks: either ownership is granted now or
                // the other-instance error is thrown.
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    //Iterate through our settings from the bundle, formatted as "mutid:op,mutid:op,mutid:op"
                    var mutexIds = Bundle.GetStringIndexedList("IIF_ConcurrencyMutex", null, defaultLimit: 10);

                    foreach (var mutexId in mutexIds) {
                        // The OR accumulates, so a single "ALL" entry anywhere in the list keeps
                        // the global mutex. A throw partway through leaves earlier product mutexes
                        // in ConcurrencyMutexes, and Run's finally releases them through
                        // LeaveConcurrencyLock.
                        bPreventDuplicateRegeneration |= CreateConcurrencyLockMutex(mutexId);
                    }

                    if (bPreventDuplicateRegeneration)
                    {
                        // We have to keep at least one mutex open for enforcing the policy if 
                        // we determine that all the mutexes did not throw exceptions for the given policy.
                        // Otherwise we exit and release the mutexes we did have granted to us.
                        ConcurrencyMutexes.Add(mutex);

                        mutex = null; // Kept: the finally block must not release it.
                    }
                    else
                    {
                        // In this branch only the product mutexes enforce the policy, so the
                        // global one is given back immediately.
                        mutex.ReleaseMutex();
                        mutex.Close();

                        mutex = null; // Avoid the catch and re-release.
                    }
                }
                else
                {
                    // The 1618 code reaches Run's Win32 catch, where it becomes the exit code and
                    // the error UI.
                    throw new Win32Exception(1618, "Another IIF instance already owns the global IIF mutex: " + globalIIFMutexId);
                }
            }
            catch (Win32Exception)
            {
                // Leave it up to the caller of this function to handle the rethrown exception.
                throw;
            }
            catch (Exception OtherException)
            {
                // Any non-Win32 failure is logged and then converted to the same 1618 code, so Run
                // handles it like an instance conflict.
                Log.WriteException("An error occurred while retrieving IIF concurrency mutexes.");
                Log.WriteException(OtherException);

                throw new Win32Exception(1618, "An error occurred while retrieving mutexes.");
            }
            finally
            {
                // The mutex is still set here only after a failure, because both normal paths set
                // it to null; release errors are ignored.
                if (mutex != null)
                {
                    try
                    {
                        mutex.ReleaseMutex();
                        mutex.Close();

                        mutex = null;
                    }
                    catch
                    {
                        // Mutex is already released, ignore exception.
                    }
                }
            }
        }

        /// <summary>
        /// Handles one list entry, whose whole text is used as the mutex name. "ALL", in any case,
        /// acquires nothing and returns true. Any other name is taken without waiting and kept in
        /// ConcurrencyMutexes, and the method returns false. A name held by another process throws
        /// Win32Exception 1618.
        /// </summary>
        protected virtual bool CreateConcurrencyLockMutex(string mutexId)
        {
            if (mutexId.Equals("ALL", StringComparison.OrdinalIgnoreCase))
            {
                // Bypass all duplicate mutex requests.
                return true;
            }

            Mutex mutex = new Mutex(initiallyOwned: true, name: mutexId);

            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                ConcurrencyMutexes.Add(mutex);
            }
            else
            {
                throw new Win32Exception(1618, "Multiple IIF instance behavior check failed for product mutex: " + mutexId);
            }

            return false;
        }

        /// <summary>
        /// Releases and closes every held mutex under the retrieval mutex, then clears the list.
        /// Every exception is swallowed, including its own timeout error, so leaving the lock never
        /// changes Run's result. After a timeout the list is neither released nor cleared here.
        /// </summary>
        public virtual void LeaveConcurrencyLock()
        {
            try
            {
                using (var retrievalMutex = GetMutexRetrievalMutex())
                {
                    if (retrievalMutex.WaitOne(TimeSpan.FromSeconds(10), true))
                    {
                        foreach (Mutex mx in ConcurrencyMutexes)
                        {
                            if (mx != null)
                            {
                                try
                                {
                                    mx.ReleaseMutex();
                                    mx.Close();
                                }
                                catch
                                {
                                    // Mutex is already released, ignore exception.
                                }
                            }
                        }
                        // Clearing the list after releasing stops a repeated call from releasing
                        // the same handles again.
                        ConcurrencyMutexes.Clear();
                        retrievalMutex.ReleaseMutex();
                    }
                    else
                    {
                        throw new Win32Exception(1618, "Unable to retrieve mutex retrieval mutex, leaving concurrency lock.");
                    }
                }
            }
            catch
            {
                // Can't do anything about it now, hopefully from last successful attempt to 
                // acquire the mutex we are released as we gracefully exit, if not we don't want 
                // to leave a record of an exception for something we can't do anything about at 
                // this phase.
            }
        }

        #endregion
    }
}

/*
 * Drives a WiX bootstrapper application through its detect, plan and apply phases by attaching
 * handlers to the engine's events. The detect handlers work out whether the main package is
 * absent, already installed, older or newer than this bundle, and record that in App.State. They
 * also sync feature checkboxes and add up prerequisite sizes. DetectComplete either hands control
 * to the UI or, when running silently, picks a launch action and calls Engine.Plan. The plan
 * handlers set feature and related-bundle request states from App.Target and the checkboxes, and
 * PlanComplete calls Engine.Apply. The cache, execute and apply-complete handlers feed percentages
 * and localized messages to Progress and set the final exit code.
 */
using System;
using WixToolset.BootstrapperApplicationApi;
using Bootstrapper.Resources;

namespace Bootstrapper.Models
{
    /// <summary>
    /// Relation between this bundle and what detection found on the machine. Absent is the first
    /// member and so the default, and the handlers test it to mean that nothing has been detected
    /// yet.
    /// </summary>
    enum AppState
    {
        Absent,
        Installed,
        Downgrade,
        Upgrade
    }

    /// <summary>
    /// The operation being carried out. DetectComplete sets it, and the plan and progress handlers
    /// read it. Unknown is the default value.
    /// </summary>
    enum InstallTarget
    {
        Unknown,
        Install,
        Uninstall,
        Repair,
        Modify
    }

    class Stages
    {
        /// <summary>
        /// Must be called once, before the engine starts detection, or the early events are missed;
        /// calling it twice would run every handler twice per event.
        /// </summary>
        public void Binding(BootstrapperApp bootstrapper)
        {
            bootstrapper.Startup += Startup;
            bootstrapper.DetectRelatedBundle += DetectRelatedBundle;
            bootstrapper.DetectRelatedMsiPackage += DetectRelatedMsiPackage;
            bootstrapper.DetectMsiFeature += DetectMsiFeature;
            bootstrapper.DetectPackageComplete += DetectPackageComplete;
            bootstrapper.DetectComplete += DetectComplete;
            bootstrapper.PlanBegin += PlanBegin;
            bootstrapper.PlanMsiFeature += PlanMsiFeature;
            bootstrapper.PlanRelatedBundle += PlanRelatedBundle;
            bootstrapper.PlanComplete += PlanComplete;
            bootstrapper.ApplyBegin += ApplyBegin;
            bootstrapper.CacheAcquireProgress += CacheAcquireProgress;
            bootstrapper.CachePayloadExtractProgress += CachePayloadExtractProgress;
            bootstrapper.CacheVerifyProgress += CacheVerifyProgress;
            bootstrapper.CacheContainerOrPayloadVerifyProgress += CacheContainerOrPayloadVerifyProgress;
            bootstrapper.ExecuteProgress += ExecuteProgress;
            bootstrapper.CacheComplete += CacheComplete;
            bootstrapper.ApplyComplete += ApplyComplete;
        }

        /// <summary>
        /// Only a status of exactly 0 counts as success; any other value, positive or negative,
        /// takes the failure path.
        /// </summary>
        static bool IsStageFailure(int hResult)
        {
            return hResult != 0;
        }

        /// <summary>
        /// Compares this bundle's version with the detected one. For example, with bundle 2.1.0 and
        /// detected 2.0.0 the comparison is greater than 0, so the state becomes Upgrade and
        /// RelatedVersion becomes 2.0.0. With detected 3.0 it becomes Downgrade. With equal
        /// versions it becomes Installed and RelatedVersion is left unchanged.
        /// </summary>
        static void SetAppState(string version)
        {
            App.Log(LogLevel.Standard, "Bootstrapper application current app version is " + AppInfo.Version + ".");
            if (App.Engine.CompareVersions(AppInfo.Version, version) > 0)
            {
                App.State = AppState.Upgrade;
                AppInfo.RelatedVersion = version;
            }
            else if (App.Engine.CompareVersions(AppInfo.Version, version) < 0)
            {
                App.State = AppState.Downgrade;
                AppInfo.RelatedVersion = version;
            }
            else
            {
                App.State = AppState.Installed;
            }
            App.Log(LogLevel.Standard, "Bootstrapper application set app state to " + App.State.ToString() + ".");
        }

        /// <summary>
        /// A failed brand check only sets the failure exit code and logs; nothing here stops
        /// detection from continuing.
        /// </summary>
        public void Startup(object sender, StartupEventArgs e)
        {
            App.Log(LogLevel.Standard, "Bootstrapper application check brand.");
            if (!CustomActions.CheckBrand())
            {
                App.ExitCode = App.InstallFailureErrorCode;
                App.Log(LogLevel.Error, "Bootstrapper application check brand failed.");
            }
        }

        /// <summary>
        /// Only features of the main package are handled. Both IsChecked and IsInstalled mirror
        /// whether the feature is installed locally, so the checkboxes start out matching the
        /// machine. Features whose Id is not reported keep their existing values.
        /// </summary>
        public void DetectMsiFeature(object sender, DetectMsiFeatureEventArgs e)
        {
            App.Log(LogLevel.Standard, $"DetectMsiFeature: PackageId={e.PackageId}, FeatureId={e.FeatureId}, State={e.State}");
            
            if (e.PackageId == AppInfo.Id)
            {
                foreach (AppFeature feature in AppInfo.Features)
                {
                    if (feature.Id == e.FeatureId)
                    {
                        feature.IsChecked = e.State == FeatureState.Local;
                        feature.IsInstalled = e.State == FeatureState.Local;
                        App.Log(LogLevel.Standard, $"DetectMsiFeature: Feature '{e.FeatureId}' set to IsChecked={feature.IsChecked}");
                    }
                }
            }
        }

        /// <summary>
        /// Every related bundle reported calls SetAppState, so when several are found the last one
        /// reported decides App.State.
        /// </summary>
        public void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            App.Log(LogLevel.Standard, "Bootstrapper application DetectRelatedBundle with version " + e.Version + ".");
            SetAppState(e.Version);
        }

        public void DetectRelatedMsiPackage(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            // Only acts while nothing has been detected yet. A state already set by a related
            // bundle therefore wins, and only the first matching MSI report sets the state.
            if (App.State == AppState.Absent)
            {
                if (AppInfo.Id == e.PackageId)
                {
                    App.Log(LogLevel.Standard, $"Bootstrapper application DetectRelatedMsiPackage: {e.PackageId} with version {e.Version}.");
                    SetAppState(e.Version);
                }
            }
        }

        public void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            // Any package other than the main one that is not Present is treated as a prerequisite
            // still to install, and its size is added to the total.
            if (AppInfo.Id != e.PackageId)
            {
                // Check if package is not installed.
                if (e.State != PackageState.Present)
                {
                    App.Log(LogLevel.Standard, "Bootstrapper application find prerequisites package: " + e.PackageId + " need to be installed.");
                    AppInfo.AddPrerequisitesSize(e.PackageId);
                }
            }
            // If no related bundle or MSI gave a version but the main package itself is present,
            // the app counts as installed at this version.
            if (App.State == AppState.Absent)
            {
                if (AppInfo.Id == e.PackageId)
                {
                    if (e.State == PackageState.Present)
                    {
                        App.Log(LogLevel.Standard, "Bootstrapper application DetectPackageComplete: find " + e.PackageId + " already installed.");
                        App.State = AppState.Installed;
                    }
                }
            }
        }

        public void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            App.Log(LogLevel.Standard, "Bootstrapper application DetectComplete stage start.");
            if (IsStageFailure(e.Status))
            {
                App.ExitCode = e.Status;
                App.Log(LogLevel.Error, $"Bootstrapper application Detect stage error with code {e.Status}.");
                // When running silently, a detect failure ends the application; in interactive
                // mode the window stays open.
                if (!App.IsUiInteractive)
                {
                    Pages.Close();
                }
            }
            else
            {
                App.Log(LogLevel.Standard, "Bootstrapper application DetectComplete stage end.");
                // A downgrade is refused unless the command is an uninstall. Interactive runs keep
                // the failure exit code but continue to the UI with Target set to Install. Silent
                // runs close and return before any planning.
                if (App.State == AppState.Downgrade)
                {
                    if (App.Command.Action != LaunchAction.Uninstall)
                    {
                        App.Log(LogLevel.Error, "A newer version " + AppInfo.RelatedVersion + " already installed.");
                        App.Log(LogLevel.Error, "Downgrade is prohibited, please manually uninstall it before trying again.");
                        App.ExitCode = App.InstallFailureErrorCode;
                        if (App.IsUiInteractive)
                        {
                            App.Target = InstallTarget.Install;
                        }
                        else
                        {
                            Pages.Close();
                            return;
                        }
                    }
                }
                // Default feature selection is applied for Absent, Upgrade and Downgrade, so an
                // Installed app keeps the checkbox states set by DetectMsiFeature.
                if (App.State != AppState.Installed)
                {
                    AppInfo.ApplyDefaultFeatures();
                }
                App.Log(LogLevel.Standard, "Bootstrapper application start plan.");
                // In interactive mode planning is left to the UI after Progress.DetectComplete. In
                // silent mode the command action is mapped to a target, and any action other than
                // Repair or Uninstall is planned as Install.
                if (App.IsUiInteractive)
                {
                    Progress.DetectComplete();
                }
                else
                {
                    if (App.Command.Action == LaunchAction.Repair)
                    {
                        App.Log(LogLevel.Standard, "Bootstrapper application plan to repair.");
                        App.Target = InstallTarget.Repair;
                        App.Log(LogLevel.Standard, $"Current App.State={App.State}, AppInfo features count={AppInfo.Features?.Count ?? 0}");
                        App.ApplyParameters();
                        App.Engine.Plan(LaunchAction.Repair);
                    }
                    else if (App.Command.Action == LaunchAction.Uninstall)
                    {
                        App.Log(LogLevel.Standard, "Bootstrapper application plan to uninstall.");
                        App.Target = InstallTarget.Uninstall;
                        App.ApplyParameters();
                        App.Engine.Plan(LaunchAction.Uninstall);
                    }
                    else
                    {
                        App.Log(LogLevel.Standard, "Bootstrapper application plan to install.");
                        App.Target = InstallTarget.Install;
                        App.ApplyParameters();
                        App.Engine.Plan(LaunchAction.Install);
                    }
                }
            }
        }

        public void PlanBegin(object sender, PlanBeginEventArgs e)
        {
            // Sets the thread culture before the resource string is read, so the message appears
            // in the selected language; each handler below that uses Resources does the same.
            Languages.EnsureCurrentThreadCulture();
            Progress.UpdateMessage(Resources.Resources.IDS_PLANNING_CHANGES);
        }

        /// <summary>
        /// Applies only to the main package. Repair forces every feature Local. Customize or Modify
        /// makes a feature Local unless it matches an unchecked entry, in which case it becomes
        /// Absent. For example, with A checked and B unchecked, B is planned Absent, A is planned
        /// Local, and an Id missing from the list is planned Local. Any other target leaves the
        /// engine's default.
        /// </summary>
        public void PlanMsiFeature(object sender, PlanMsiFeatureEventArgs e)
        {
            if (e.PackageId == AppInfo.Id)
            {
                if (App.Target == InstallTarget.Repair)
                {
                    e.State = FeatureState.Local;
                }
                else if (App.IsCustomize || App.Target == InstallTarget.Modify)
                {
                    e.State = FeatureState.Local;
                    foreach (AppFeature feature in AppInfo.Features)
                    {
                        if (!feature.IsChecked && feature.Id == e.FeatureId)
                        {
                            e.State = FeatureState.Absent;
                            return;
                        }
                    }
                }
            }
        }

        public void PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            App.Log(LogLevel.Standard, "Bootstrapper application PlanRelatedBundle for bundle " + e.BundleId + ".");
            // During an upgrade each related bundle is requested Absent so the old bundle is
            // removed; in all other states the engine's default request stands.
            if (App.State == AppState.Upgrade)
            {
                e.State = RequestState.Absent;
                App.Log(LogLevel.Standard, "Bootstrapper application planned to remove old bundle during upgrade.");
            }
        }

        public void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            App.Log(LogLevel.Standard, "Bootstrapper application PlanComplete stage start.");
            // A plan failure skips Apply entirely: interactive runs show the completed page and
            // silent runs close.
            if (IsStageFailure(e.Status))
            {
                App.ExitCode = e.Status;
                App.Log(LogLevel.Error, $"Bootstrapper application Plan stage error with code {e.Status}.");
                if (App.IsUiInteractive)
                {
                    Progress.Complete();
                }
                else
                {
                    Pages.Close();
                }
            }
            else
            {
                App.Log(LogLevel.Standard, "Bootstrapper application PlanComplete stage end.");
                App.Log(LogLevel.Standard, "Bootstrapper application start apply.");
                // Starting Apply with the window handle leads into the cache and execute progress
                // events handled below.
                App.Engine.Apply(App.WindowHandle);
            }
        }

        public void ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            Languages.EnsureCurrentThreadCulture();
            Progress.UpdateMessage(Resources.Resources.IDS_APPLYING_CHANGES);
        }

        public void CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            Languages.EnsureCurrentThreadCulture();
            // Cache progress is kept in its own field, separate from ApplyStagePercent, which the
            // execute phase updates.
            Progress.CacheStagePercent = e.OverallPercentage;
            Progress.UpdateMessage(string.Format(Resources.Resources.IDS_RETRIEVING_PACKAGE, e.PackageOrContainerId));
        }

        public void CachePayloadExtractProgress(object sender, CachePayloadExtractProgressEventArgs e)
        {
            Languages.EnsureCurrentThreadCulture();
            Progress.CacheStagePercent = e.OverallPercentage;
            Progress.UpdateMessage(string.Format(Resources.Resources.IDS_EXTRACTING_PACKAGE, e.PackageOrContainerId));
        }

        public void CacheVerifyProgress(object sender, CacheVerifyProgressEventArgs e)
        {
            Languages.EnsureCurrentThreadCulture();
            Progress.CacheStagePercent = e.OverallPercentage;
            Progress.UpdateMessage(string.Format(Resources.Resources.IDS_VERIFYING_PACKAGE, e.PackageOrContainerId));
        }

        public void CacheContainerOrPayloadVerifyProgress(object sender, CacheContainerOrPayloadVerifyProgressEventArgs e)
        {
            Languages.EnsureCurrentThreadCulture();
            Progress.CacheStagePercent = e.OverallPercentage;
            // Container or payload verification shows the same verifying message as
            // CacheVerifyProgress.
            Progress.UpdateMessage(string.Format(Resources.Resources.IDS_VERIFYING_PACKAGE, e.PackageOrContainerId));
        }

        public void CacheComplete(object sender, CacheCompleteEventArgs e)
        {
            Languages.EnsureCurrentThreadCulture();
            // Set to 100 directly, whatever percentage the last cache event reported.
            Progress.CacheStagePercent = 100;
            Progress.UpdateMessage(Resources.Resources.IDS_CACHING_COMPLETE);
        }

        public void ExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            Languages.EnsureCurrentThreadCulture();
            Progress.ApplyStagePercent = e.OverallPercentage;
            // Uninstall shows the uninstalling text; every other target, including Repair and
            // Modify, shows the installing text, formatted with the package id.
            Progress.UpdateMessage(string.Format(App.Target == InstallTarget.Uninstall ? Resources.Resources.IDS_UNINSTALLING_PACKAGE : Resources.Resources.IDS_INSTALLING_PACKAGE, e.PackageId));
        }

        /// <summary>
        /// Progress is set to 100 and the completion message is shown even when apply failed, and a
        /// failure status replaces the exit code. The restart request is recorded only in
        /// interactive mode; silent runs close without recording it.
        /// </summary>
        public void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            Languages.EnsureCurrentThreadCulture();
            App.Log(LogLevel.Standard, "Bootstrapper application ApplyComplete stage start.");
            Progress.ApplyStagePercent = 100;
            Progress.UpdateMessage(Resources.Resources.IDS_APPLYING_COMPLETE);
            if (IsStageFailure(e.Status))
            {
                App.ExitCode = e.Status;
                App.Log(LogLevel.Error, $"Bootstrapper application Apply stage error with code {e.Status}.");
            }
            App.Log(LogLevel.Standard, "Bootstrapper application ApplyComplete stage end.");
            if (App.IsUiInteractive)
            {
                if (e.Restart == ApplyRestart.RestartRequired)
                {
                    App.RestartRequired = true;
                }
                Progress.Complete();
            }
            else
            {
                Pages.Close();
            }
        }
    }
}

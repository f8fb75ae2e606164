/*
 * Runs the bootstrapper application with no installer behind it. An engine double answers
 * variables from a fixed dictionary and ignores detect, plan, apply and quit, so each test raises
 * events itself through the app's public On* raisers. Start resets App's static fields and sets
 * the engine and command before AppInfo.Initialize runs. It then passes a new app to
 * Stages().Binding. Tests check App, AppInfo or Progress, or the State a plan handler writes back
 * into its event argument.
 */
using Bootstrapper;
using Bootstrapper.Models;
using WixToolset.BootstrapperApplicationApi;
using LogLevel = WixToolset.BootstrapperApplicationApi.LogLevel;
using Xunit;

// The bootstrapper application keeps its state in static classes, so its tests share one class
// and run one after another. Runs are interactive: a silent run ends in the WPF dispatcher.
public class BootstrapperAppTests
{
    /// <summary>
    /// Variable reads and writes share the dictionary Start passes in. A missing variable reads as
    /// an empty string and a non-numeric one as 0. Detect, Plan, Apply and Quit do nothing, so no
    /// event arrives unless a test raises it.
    /// </summary>
    class EngineDouble(Dictionary<string, string> variables) : IEngine
    {
        public string GetVariableString(string name) => variables.GetValueOrDefault(name, string.Empty);
        public string GetVariableVersion(string name) => GetVariableString(name);
        public long GetVariableNumeric(string name) => long.TryParse(GetVariableString(name), out var value) ? value : 0;
        public void SetVariableString(string name, string value, bool formatted) => variables[name] = value;
        /// <summary>
        /// Version.Parse needs two to four numeric parts, so "2" or "v2" throws here. Comparing
        /// "3.0.0" with "2.0.0" gives 1.
        /// </summary>
        public int CompareVersions(string version1, string version2) => Version.Parse(version1).CompareTo(Version.Parse(version2));
        public void Log(LogLevel level, string message) { }
        public void Detect() { }
        public void Plan(LaunchAction action) { }
        public void Apply(IntPtr hwndParent) { }
        public void Quit(int exitCode) { }
    }

    record CommandDouble(Display Display, LaunchAction Action) : IBootstrapperCommand;

    static BootstrapperApp Start(LaunchAction action = LaunchAction.Install, string disableLanguage = "")
    {
        // FeatureList has a space after a comma and an entry with no colon, and FeatureDefault is
        // lower case. The feature test still expects just F1 and F2, with F2 checked. Only F1 has
        // a size variable.
        App.Engine = new EngineDouble(new Dictionary<string, string>
        {
            ["AppId"] = "Main",
            ["WixBundleVersion"] = "2.0.0",
            ["FeatureList"] = "F1:One, F2:Two,broken",
            ["FeatureDefault"] = "f2",
            ["F1_Size"] = "1024",
            ["DisableLanguage"] = disableLanguage
        });
        App.Command = new CommandDouble(Display.Full, action);
        App.State = AppState.Absent;
        App.Target = InstallTarget.Unknown;
        App.ExitCode = 0;
        App.IsUiInteractive = true;
        App.IsCustomize = false;
        AppInfo.Initialize();
        var app = new BootstrapperApp();
        new Stages().Binding(app);
        return app;
    }

    [Theory]
    [InlineData("3.0.0", "Downgrade")]
    [InlineData("1.0.0", "Upgrade")]
    [InlineData("2.0.0", "Installed")]
    public void RelatedBundleVersionDecidesTheState(string version, string expected)
    {
        // The bundle is 2.0.0, so a newer related bundle is expected to mean a downgrade, an older
        // one an upgrade and the same version an installed bundle.
        Start().OnDetectRelatedBundle(new DetectRelatedBundleEventArgs(version));
        Assert.Equal(Enum.Parse<AppState>(expected), App.State);
    }

    [Theory]
    [InlineData(LaunchAction.Install, 1603)]
    [InlineData(LaunchAction.Repair, 1603)]
    [InlineData(LaunchAction.Uninstall, 0)]
    public void DowngradeRefusesAllButUninstall(LaunchAction action, int exitCode)
    {
        // Once a downgrade is detected, completing detect is expected to set exit code 1603 for
        // install and repair but leave 0 for uninstall.
        var app = Start(action);
        app.OnDetectRelatedBundle(new DetectRelatedBundleEventArgs("3.0.0"));
        app.OnDetectComplete(new DetectCompleteEventArgs(0));
        Assert.Equal(exitCode, App.ExitCode);
    }

    [Fact]
    public void FeaturesComeFromFeatureListWithDefaultsChecked()
    {
        Start().OnDetectComplete(new DetectCompleteEventArgs(0));
        Assert.Equal(["F1", "F2"], AppInfo.Features.Select(feature => feature.Id));
        Assert.Equal(1024, AppInfo.Features[0].Size);
        Assert.Equal([false, true], AppInfo.Features.Select(feature => feature.IsChecked));
    }

    [Theory]
    [InlineData("Install", true, "F1", FeatureState.Absent)]
    [InlineData("Install", true, "F2", FeatureState.Local)]
    [InlineData("Repair", false, "F1", FeatureState.Local)]
    public void PlanMsiFeatureFollowsTheChoice(string target, bool customize, string featureId, FeatureState expected)
    {
        var app = Start();
        // Target and IsCustomize are set after detect completes. The argument starts at Unknown,
        // so the expected state must come from the handler: with customize, unchecked F1 goes
        // Absent and checked F2 goes Local. A repair without customize asks Local even for
        // unchecked F1.
        app.OnDetectComplete(new DetectCompleteEventArgs(0));
        App.Target = Enum.Parse<InstallTarget>(target);
        App.IsCustomize = customize;
        var args = new PlanMsiFeatureEventArgs("Main", featureId, FeatureState.Unknown);
        app.OnPlanMsiFeature(args);
        Assert.Equal(expected, args.State);
    }

    [Theory]
    [InlineData("1.0.0", RequestState.Absent)]
    [InlineData("2.0.0", RequestState.Present)]
    public void UpgradeRemovesTheOldBundle(string relatedVersion, RequestState expected)
    {
        var app = Start();
        app.OnDetectRelatedBundle(new DetectRelatedBundleEventArgs(relatedVersion));
        // The recommended Present is expected to become Absent only for an older related bundle
        // (1.0.0 against 2.0.0).
        var args = new PlanRelatedBundleEventArgs("{old}", RequestState.Present);
        app.OnPlanRelatedBundle(args);
        Assert.Equal(expected, args.State);
    }

    [Theory]
    [InlineData("Install", "installing package Main")]
    [InlineData("Uninstall", "uninstalling package Main")]
    public void ExecuteProgressNamesThePackage(string target, string message)
    {
        var app = Start();
        App.Target = Enum.Parse<InstallTarget>(target);
        app.OnExecuteProgress(new ExecuteProgressEventArgs("Main", 40));
        Assert.Equal(message, Progress.Message);
        Assert.Equal(40, Progress.ApplyStagePercent);
    }

    [Fact]
    public void DisabledLanguagesAreLeftOut()
    {
        // The list has a space after its comma, yet KOR and CHS are both expected gone. The
        // display name at index 1 is expected to match the code at index 1, DEU.
        Start(disableLanguage: "KOR, CHS");
        Assert.Equal(["ENU", "DEU", "ESP", "FRA", "JPN", "ITA", "PTB"], AppInfo.LanguageList);
        Assert.Equal("Deutsch", AppInfo.LanguageDisplayList[1]);
    }

    [Theory]
    [InlineData(512, "512 Bytes")]
    [InlineData(1536, "1.5 KB")]
    [InlineData(5L * 1024 * 1024, "5.0 MB")]
    [InlineData(3L * 1024 * 1024 * 1024, "3.0 GB")]
    public void SizeStringPicksItsUnit(long size, string expected)
    {
        // Units step by 1024: 1536 / 1024 = 1.5 gives "1.5 KB". Sizes under 1024 are expected in
        // whole bytes, and larger ones with one decimal.
        Assert.Equal(expected, Conversion.LongSizeToString(size));
    }
}

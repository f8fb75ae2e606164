// Stand-in for the installer engine API: the engine and command interfaces and the enums the
// bootstrapper application uses, with only the members it calls.
namespace WixToolset.BootstrapperApplicationApi
{
    public enum Display
    {
        Unknown,
        Embedded,
        None,
        Passive,
        Full
    }

    public enum LaunchAction
    {
        Unknown,
        Help,
        Layout,
        UnsafeUninstall,
        Uninstall,
        Cache,
        Install,
        Modify,
        Repair,
        UpdateReplace,
        UpdateReplaceEmbedded
    }

    public enum LogLevel
    {
        None,
        Standard,
        Verbose,
        Debug,
        Error
    }

    public enum FeatureState
    {
        Unknown,
        Absent,
        Advertised,
        Local,
        Source
    }

    public enum PackageState
    {
        Unknown,
        Obsolete,
        Absent,
        Present,
        Superseded
    }

    public enum RequestState
    {
        None,
        ForceAbsent,
        Absent,
        Cache,
        Present,
        ForcePresent,
        Repair
    }

    public enum ApplyRestart
    {
        None,
        RestartRequired,
        RestartInitiated
    }

    public interface IBootstrapperCommand
    {
        Display Display { get; }
        LaunchAction Action { get; }
    }

    public interface IEngine
    {
        string GetVariableString(string name);
        string GetVariableVersion(string name);
        long GetVariableNumeric(string name);
        void SetVariableString(string name, string value, bool formatted);
        int CompareVersions(string version1, string version2);
        void Log(LogLevel level, string message);
        void Detect();
        void Plan(LaunchAction action);
        void Apply(IntPtr hwndParent);
        void Quit(int exitCode);
    }
}

using System;

namespace Intel.Deployment.Bootstrapper
{
  public static class Error
  {
    public const Int32 ErrorBase = 20000; // Guarantees that our errors are distinct from bootstrapper engine return codes
    public const Int32 RebootPending = ErrorBase + 1;
    public const Int32 InvalidOperatingSystem = ErrorBase + 2;

    [Obsolete("This error is no longer valid, since this installer is capable of installing the .Net Framework.", true)]
    public const Int32 InvalidDotNetVersion = ErrorBase + 3;

    public const Int32 NoDeviceMatch = ErrorBase + 4;
    public const Int32 DowngradeRefused = ErrorBase + 5;
    public const Int32 Extract = ErrorBase + 7;
    public const Int32 DowngradeDetected = ErrorBase + 8;
    public const Int32 BadPath = ErrorBase + 9;
    public const Int32 InvalidBuildConfig = ErrorBase + 10;
  }

  /// <summary>
  /// The different ways the installer can be run
  /// </summary>
  public enum RunMode
  {
    NoInstall,
    Help,
    DisplayVersion,
    Extract,
    ExtractMup,
    Uninstall,
    Repair,
    Modify,
    Install
  }
}

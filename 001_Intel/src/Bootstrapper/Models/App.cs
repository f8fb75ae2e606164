/*
 * Holds the bootstrapper's process-wide state in static properties. Initialize stores the engine
 * and command, resets the state and fills AppInfo, which reads through Engine, so Initialize must
 * run before any other member. Log and ApplyParameters then forward to that same engine.
 */
using System.Windows.Threading;
using WixToolset.BootstrapperApplicationApi;

namespace Bootstrapper.Models
{
    internal static class App
    {
        public static IEngine? Engine { get; set; }
        public static IBootstrapperCommand? Command { get; set; }
        public static nint WindowHandle { get; set; }
        public static Dispatcher? MainDispatcher { get; set; }
        
        public static AppState State { get; set; }
        public static InstallTarget Target { get; set; }
        public static int ExitCode { get; set; }
        
        public static bool IsUiInteractive { get; set; }
        public static bool IsCustomize { get; set; }
        public static bool RestartRequired { get; set; }

        public static readonly int InstallFailureErrorCode = 1603;
        
        public static void Initialize(IEngine engine, IBootstrapperCommand command)
        {
            Engine = engine;
            Command = command;
            WindowHandle = IntPtr.Zero;
            // Captures the dispatcher of whichever thread calls Initialize, so MainDispatcher
            // refers to that thread afterwards.
            MainDispatcher = Dispatcher.CurrentDispatcher;
            
            State = AppState.Absent;
            Target = InstallTarget.Unknown;
            ExitCode = 0;

            // Only a Full display counts as interactive; every other display mode leaves this
            // false.
            IsUiInteractive = command.Display == Display.Full;
            IsCustomize = false;
            RestartRequired = false;

            // Runs last because AppInfo.Initialize reads variables through App.Engine, which is
            // assigned above.
            AppInfo.Initialize();
        }
        
        public static void Log(LogLevel level, string message)
        {
            Engine!.Log(level, message);
        }
        
        /// <summary>
        /// Collects the language, which is skipped for uninstall, and the install path, only when
        /// customizing, into AppInfo.InstallParameters. It then writes every entry there, including
        /// ones added earlier, to the engine as a non-formatted string variable.
        /// </summary>
        public static void ApplyParameters()
        {
            if (Target != InstallTarget.Uninstall)
            {
                AppInfo.AddParameter("InstallLanguage", AppInfo.LanguageList[AppInfo.LanguageIndex]);
            }

            if (IsCustomize)
            {
                AppInfo.AddParameter("InstallPath", AppInfo.InstallPath);
            }

            foreach (var parameter in AppInfo.InstallParameters)
            {
                Engine!.SetVariableString(parameter.Key, parameter.Value, false);
            }
        }
    }
}

// Stand-in for the installer engine API: what starts a bootstrapper application, and an engine
// that answers from its own state. Variables come from NAME=VALUE arguments on the command line,
// the display and action from the engine's usual switches (-quiet, -passive, -uninstall, -repair,
// -modify); detect, plan and apply report success to the application on a worker thread.
namespace WixToolset.BootstrapperApplicationApi
{
    public static class ManagedBootstrapperApplication
    {
        public static int Run(BootstrapperApplication application)
        {
            var display = Display.Full;
            var action = LaunchAction.Install;
            var variables = new Dictionary<string, string>();
            foreach (var arg in Environment.GetCommandLineArgs().Skip(1))
            {
                switch (arg.TrimStart('-', '/').ToLowerInvariant())
                {
                    case "q":
                    case "quiet":
                    case "s":
                    case "silent":
                        display = Display.None;
                        break;
                    case "passive":
                        display = Display.Passive;
                        break;
                    case "uninstall":
                        action = LaunchAction.Uninstall;
                        break;
                    case "repair":
                        action = LaunchAction.Repair;
                        break;
                    case "modify":
                        action = LaunchAction.Modify;
                        break;
                    default:
                        var pair = arg.Split('=', 2);
                        if (pair.Length == 2)
                            variables[pair[0]] = pair[1];
                        break;
                }
            }

            var engine = new StandInEngine(application, variables);
            application.Start(engine, new StandInCommand(display, action));
            return engine.ExitCode;
        }
    }

    internal record StandInCommand(Display Display, LaunchAction Action) : IBootstrapperCommand;

    internal class StandInEngine(BootstrapperApplication application, Dictionary<string, string> variables) : IEngine
    {
        private Task _queue = Task.CompletedTask;
        private bool _started;

        public int ExitCode { get; private set; }

        public string GetVariableString(string name)
        {
            return variables.TryGetValue(name, out var value) ? value : string.Empty;
        }

        public string GetVariableVersion(string name)
        {
            return GetVariableString(name);
        }

        public long GetVariableNumeric(string name)
        {
            return long.TryParse(GetVariableString(name), out var value) ? value : 0;
        }

        public void SetVariableString(string name, string value, bool formatted)
        {
            variables[name] = value;
        }

        /// <summary>
        /// Compares dotted versions part by part, numerically where both parts are numbers; a
        /// leading 'v' is ignored and missing parts count as 0.
        /// </summary>
        public int CompareVersions(string version1, string version2)
        {
            var parts1 = version1.TrimStart('v', 'V').Split('.');
            var parts2 = version2.TrimStart('v', 'V').Split('.');
            for (var i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                var part1 = i < parts1.Length ? parts1[i] : "0";
                var part2 = i < parts2.Length ? parts2[i] : "0";
                var result = long.TryParse(part1, out var number1) && long.TryParse(part2, out var number2)
                    ? number1.CompareTo(number2)
                    : string.CompareOrdinal(part1, part2);
                if (result != 0)
                    return Math.Sign(result);
            }
            return 0;
        }

        public void Log(LogLevel level, string message)
        {
            Console.Error.WriteLine($"[{level}] {message}");
        }

        public void Detect()
        {
            // Unlike the installer engine, this stub never reports a related bundle, package or
            // feature. Startup is raised only just before the first detect result, and detect
            // always completes with status 0.
            Post(() =>
            {
                if (!_started)
                {
                    _started = true;
                    application.OnStartup(new StartupEventArgs());
                }
                application.OnDetectComplete(new DetectCompleteEventArgs(0));
            });
        }

        /// <summary>
        /// The requested action is ignored, and no package or feature is planned, so plan handlers
        /// for those are never raised here.
        /// </summary>
        public void Plan(LaunchAction action)
        {
            Post(() =>
            {
                application.OnPlanBegin(new PlanBeginEventArgs());
                application.OnPlanComplete(new PlanCompleteEventArgs(0));
            });
        }

        /// <summary>
        /// hwndParent is ignored. Apply raises no cache or execute progress, only begin, cache
        /// completion and a successful completion with no restart.
        /// </summary>
        public void Apply(IntPtr hwndParent)
        {
            Post(() =>
            {
                application.OnApplyBegin(new ApplyBeginEventArgs());
                application.OnCacheComplete(new CacheCompleteEventArgs());
                application.OnApplyComplete(new ApplyCompleteEventArgs(0, ApplyRestart.None));
            });
        }

        public void Quit(int exitCode)
        {
            // Quit only records the code. Run reads it as soon as the application's Run returns,
            // so a Quit from a message still queued after that is not returned.
            ExitCode = exitCode;
        }

        // The engine calls the application back on its own thread, one message after another.
        private void Post(Action message)
        {
            lock (this)
                _queue = _queue.ContinueWith(_ => message(), TaskScheduler.Default);
        }
    }
}

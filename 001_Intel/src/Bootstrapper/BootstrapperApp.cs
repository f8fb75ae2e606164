/*
 * Hosts the installer UI as a managed WiX bootstrapper application: OnCreate keeps the engine and
 * command, and Run passes them to shared app state, wires the stages, tries to open the window,
 * then detects, shows the pages and quits.
 */
using Bootstrapper.Models;
using WixToolset.BootstrapperApplicationApi;

namespace Bootstrapper
{
    internal class BootstrapperApp : BootstrapperApplication
    {
        private IEngine? _engine;
        private IBootstrapperCommand? _command;

        [STAThread]
        public static int Main()
        {
            return ManagedBootstrapperApplication.Run(new BootstrapperApp());
        }

        protected override void OnCreate(CreateEventArgs args)
        {
            base.OnCreate(args);
            _engine = args.Engine;
            _command = args.Command;
        }

        protected override void Run()
        {
            App.Initialize(_engine!, _command!);
            new Stages().Binding(this);
            // Without a window the run goes on as a silent one, which plans and closes by itself.
            if (!new Pages().TryLaunchMainWindow())
                App.IsUiInteractive = false;
            App.Engine!.Detect();
            Pages.Show();
            // Quit is reached only after Pages.Show returns, and it passes on whatever exit code
            // the run left in App.ExitCode.
            App.Engine.Quit(App.ExitCode);
        }
    }
}

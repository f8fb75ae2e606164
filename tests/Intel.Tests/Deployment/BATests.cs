/*
 * Tests the BA bootstrapper application against the in-memory EngineDouble. It covers exit-code
 * filtering, the restart decision at shutdown, custom-action messages, extraction events, the
 * assembly's host registration and the cross-process concurrency lock. TestBA opens protected
 * members to the tests. Create builds each BA with a chosen display and restart mode, then gives
 * it a fresh CommandSettings whose private _BA field is set, through reflection, back to that BA.
 */
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Intel.Deployment.Bootstrapper.Tests
{
    public class BATests
    {
        /// <summary>
        /// Exposes BA's protected hooks as public methods so tests can drive them directly.
        /// </summary>
        private sealed class TestBA : BA
        {
            public int FilterExit(int code) { return FilterExitCode(code); }
            /// <summary>
            /// Wraps the engine's proposed result in event args, runs OnShutdown and returns
            /// whatever result the BA left in the args.
            /// </summary>
            public Result Shutdown(Result engineResult)
            {
                var args = new ShutdownEventArgs { Result = engineResult };
                OnShutdown(args);
                return args.Result;
            }
            /// <summary>
            /// Raises an MSI message for package "pkg" with Info type, where data holds the message
            /// fields.
            /// </summary>
            public void MsiMessage(params string[] data) { OnExecuteMsiMessage(new ExecuteMsiMessageEventArgs("pkg", InstallMessage.Info, 0, "", data, 0)); }
            /// <summary>
            /// Reads BA's non-public Result getter through reflection, since the tests cannot reach
            /// it directly.
            /// </summary>
            public int ExitCode { get { return (int)typeof(BA).GetProperty("Result").GetGetMethod(true).Invoke(this, null); } }
        }

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test starts with an empty
        /// variable store.
        /// </summary>
        private readonly EngineDouble _Engine = new EngineDouble();

        private TestBA Create(Display display = Display.Full, Restart restart = Restart.Prompt)
        {
            var ba = _Engine.CreateBA<TestBA>(display: display, restart: restart);
            ba.CommandSettings = new CommandSettings();
            typeof(CommandSettings).GetField("_BA", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ba.CommandSettings, ba);
            return ba;
        }

        /// <summary>
        /// With MupBehavior off, codes pass through unchanged. With it on, 3010 and 20005 pass, and
        /// 1234 becomes 1603.
        /// </summary>
        [Theory]
        [InlineData(false, 1234, 1234)]
        [InlineData(true, 3010, 3010)]
        [InlineData(true, 20005, 20005)]
        [InlineData(true, 1234, 1603)]
        public void Mup_behavior_maps_unsupported_exit_codes(bool mupBehavior, int code, int expected)
        {
            var ba = Create();
            ba.CommandSettings.MupBehavior = mupBehavior;

            Assert.Equal(expected, ba.FilterExit(code));
        }

        /// <summary>
        /// Rows in order: Passive/Never with result 1641 turns the engine's Restart into None.
        /// Passive/Automatic with 1641 turns None into Restart. Full/Never with result 0 keeps
        /// Restart. Full/Prompt with 0 keeps None.
        /// </summary>
        [Theory]
        [InlineData(Display.Passive, Restart.Never, 1641, Result.Restart, Result.None)]
        [InlineData(Display.Passive, Restart.Automatic, 1641, Result.None, Result.Restart)]
        [InlineData(Display.Full, Restart.Never, 0, Result.Restart, Result.Restart)]
        [InlineData(Display.Full, Restart.Prompt, 0, Result.None, Result.None)]
        public void Shutdown_restarts_only_when_the_result_says_so(Display display, Restart restart, int result, Result engineResult, Result expected)
        {
            var ba = Create(display, restart);
            ba.Result = result;

            Assert.Equal(expected, ba.Shutdown(engineResult));
        }

        [Fact]
        public void A_custom_action_asking_for_a_restart_sets_3010()
        {
            var ba = Create();

            // The message data alone must set OverrideRebootRequired and the exit code 3010.
            ba.MsiMessage("IIFCustomActionInfo_3010");

            Assert.True(ba.OverrideRebootRequired);
            Assert.Equal(3010, ba.ExitCode);
        }

        [Theory]
        [InlineData(true, 1223)]
        [InlineData(false, 20007)]
        public void Extraction_completes_with_cancel_or_error(bool cancelAtBegin, int expected)
        {
            // Extraction targets a random path that does not exist under the temp folder.
            var ba = Create(Display.None, Restart.Never);
            int? status = null;
            // Cancelling at ExtractBegin must end with status 1223. Allowing the extraction of the
            // missing path must end with 20007. ExtractComplete reports the status either way.
            ba.ExtractBegin += (s, e) => e.Result = cancelAtBegin ? Result.Cancel : Result.Ok;
            ba.ExtractComplete += (s, e) => status = e.Status;

            ba.Engine.Extract(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));

            Assert.Equal(expected, status);
        }

        [Fact]
        public void The_assembly_names_BA_for_the_managed_host()
        {
            var attribute = typeof(BA).Assembly.GetCustomAttribute<BootstrapperApplicationAttribute>();
            // BootstrapperCore.config must sit next to the BA assembly.
            var config = System.Xml.Linq.XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(BA).Assembly.Location), "BootstrapperCore.config"));

            Assert.Equal(typeof(BA), attribute.BootstrapperApplicationType);
            // Exactly one host element must exist, and its assemblyName must equal BA's assembly
            // name.
            Assert.Equal(typeof(BA).Assembly.GetName().Name, config.Descendants("host").Single().Attribute("assemblyName").Value);
        }

        [Theory]
        [InlineData(null, "product mutex")]
        [InlineData("ALL", "global IIF mutex")]
        public void A_second_instance_is_refused_while_the_first_holds_its_mutex(string mutexId, string refusal)
        {
            // Another installer process holds a handle on the mutex that guards the lock.
            using var retrieval = new Mutex(false, @"Global\1AE361AC-6D29-4C31-8353-7E02C901CD8B");
            var first = Create();
            // With no ID given, a new GUID makes the mutex name unique, so parallel or leftover
            // runs cannot collide. "ALL" is expected to select the global mutex instead.
            _Engine.Variables["IIF_ConcurrencyMutex_0"] = mutexId ?? @"Global\IntelTests-" + Guid.NewGuid();
            first.EnterConcurrencyLock();
            Exception refused = null;
            // The second BA runs on another thread because a .NET Mutex can be re-acquired by the
            // thread that owns it. A second attempt from the same thread would succeed.
            var thread = new Thread(() => { try { Create().EnterConcurrencyLock(); } catch (Exception e) { refused = e; } });
            thread.Start();
            thread.Join();
            // The first lock is released only after the second attempt has finished, so that
            // attempt always meets a held lock.
            first.LeaveConcurrencyLock();

            // The refusal must be a Win32Exception with code 1618, and its message must name which
            // mutex refused.
            Assert.Equal(1618, Assert.IsType<System.ComponentModel.Win32Exception>(refused).NativeErrorCode);
            Assert.Contains(refusal, refused.Message);
        }
    }
}

/*
 * Tests command-line parsing in CommandSettings on argument arrays supplied by the test.
 * ParsedSettings replays Initialize in order: attach the BA through its private field, set
 * defaults, run the pre-parse checks, then let CommandLineParser fill the settings. Post-parse
 * checks run separately through VerifyPostParse. The UI culture is saved at construction and
 * restored in Dispose, because /lang changes it on the test thread.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Milazo.Tools.CommandLine;
using Xunit;

namespace Intel.Deployment.Bootstrapper.Tests
{
    public class CommandSettingsTests : IDisposable
    {
        /// <summary>
        /// Runs the steps of CommandSettings.Initialize on given arguments; Initialize itself reads
        /// them through Command.GetCommandLineArgs, which calls into Windows.
        /// </summary>
        private sealed class ParsedSettings : CommandSettings
        {
            /// <summary>
            /// The steps run in a fixed order: attach the BA, set defaults, run the pre-parse
            /// checks, then parse.
            /// </summary>
            public ParsedSettings(BA ba, params string[] args)
            {
                typeof(CommandSettings).GetField("_BA", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, ba);
                SetDefaultValues();
                VerifyPreParseSettings();
                CommandLineParser.GetSettings<CommandSettings>(this, ParserInfo, args);
            }

            public void VerifyPostParse()
            {
                VerifyPostParseSettings();
            }
        }

        /// <summary>
        /// Captured when the test instance is created, before any /lang switch runs.
        /// </summary>
        private readonly CultureInfo _Culture = Thread.CurrentThread.CurrentUICulture;
        private readonly EngineDouble _Engine = new EngineDouble();

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = _Culture;
        }

        /// <summary>
        /// The settings are attached to the BA only after parsing has finished.
        /// </summary>
        private ParsedSettings Parse(params string[] args)
        {
            var ba = _Engine.CreateBA();
            var settings = new ParsedSettings(ba, args);
            ba.CommandSettings = settings;
            return settings;
        }

        [Fact]
        public void Extract_takes_the_path_and_sets_the_action()
        {
            // The switch name is matched regardless of case, and the path is made absolute.
            // "-quiet" is not recognised, so it is left in GlobalUnconsumedArguments.
            var settings = Parse("/EXTRACT", "/tmp/out", "-quiet");

            Assert.Equal(IIFAction.Extract, settings.Action);
            Assert.Equal(Path.GetFullPath("/tmp/out"), settings.ExtractPath);
            Assert.Equal(new[] { "-quiet" }, settings.GlobalUnconsumedArguments);
        }

        /// <summary>
        /// A later, lower action never replaces an earlier, higher one: /noinstall followed by
        /// /about gives About, and /about followed by /extractinf gives About. With no switches,
        /// the action is Install.
        /// </summary>
        [Theory]
        [InlineData(IIFAction.About, "/about")]
        [InlineData(IIFAction.About, "-ver")]
        [InlineData(IIFAction.NoInstall, "/noinstall")]
        [InlineData(IIFAction.About, "/noinstall", "/about")]
        [InlineData(IIFAction.About, "/about", "/extractinf", "x")]
        [InlineData(IIFAction.Install)]
        public void The_action_only_rises(IIFAction expected, params string[] args)
        {
            Assert.Equal(expected, Parse(args).Action);
        }

        /// <summary>
        /// "409" and "0407" are read as hex LCIDs, 0x409 for en-US and 0x407 for de-DE. A culture
        /// name is also accepted. The value may follow as a separate argument, after a colon or
        /// after an equals sign.
        /// </summary>
        [Theory]
        [InlineData("en-US", "/lang", "409")]
        [InlineData("de-DE", "/lang:0407")]
        [InlineData("fr-FR", "/LCID=fr-FR")]
        public void Lang_takes_a_hex_lcid_or_a_name(string culture, params string[] args)
        {
            Parse(args);

            Assert.Equal(culture, Thread.CurrentThread.CurrentUICulture.Name);
        }

        [Fact]
        public void Flags_are_set_by_their_switches()
        {
            // /nolaunch clears LaunchApplication. InstallDriverOnly keeps its default of false.
            var settings = Parse("/downgrade", "/mupbehavior", "/nolaunch");

            Assert.True(settings.ForceDowngrade);
            Assert.True(settings.MupBehavior);
            Assert.False(settings.InstallDriverOnly);
            Assert.False(settings.LaunchApplication);
        }

        /// <summary>
        /// A missing catalog file, a folder that does not exist, a name that is not a culture, and
        /// /path without a value must each throw ArgumentException during the parse.
        /// </summary>
        [Theory]
        [InlineData("/drvsig", "missing.cat")]
        [InlineData("/drvsource", "/no/such/folder")]
        [InlineData("/lang", "not a culture!")]
        [InlineData("/path")]
        public void Refused_values_end_the_parse(params string[] args)
        {
            Assert.Throws<ArgumentException>(() => Parse(args));
        }

        [Fact]
        public void An_accepted_catalog_is_validated_and_set_for_the_bundle()
        {
            var catalog = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".cat");
            // An empty file is enough for the catalog to be accepted. The path is published in
            // IIF_DRIVERSIG and consumed from the argument list.
            File.WriteAllText(catalog, "");
            try
            {
                var settings = Parse("/drvsig", catalog);

                Assert.Equal(catalog, _Engine.Variables["IIF_DRIVERSIG"]);
                Assert.Empty(settings.GlobalUnconsumedArguments);
            }
            finally
            {
                File.Delete(catalog);
            }
        }

        /// <summary>
        /// Rows: /about under None, /noinstall under Passive, and /extract under Full each refuse
        /// with 1639. No switches under Passive/Always pass.
        /// </summary>
        [Theory]
        [InlineData(1639, Display.None, Restart.Never, "/about")]
        [InlineData(1639, Display.Passive, Restart.Never, "/noinstall")]
        [InlineData(1639, Display.Full, Restart.Prompt, "/extract", "x")]
        [InlineData(0, Display.Passive, Restart.Always)]
        public void Post_parse_checks_accept_the_line_or_refuse_with_1639(int expected, Display display, Restart restart, params string[] args)
        {
            var ba = _Engine.CreateBA(display: display, restart: restart);
            // IIF_DRIVERSIG holds a catalog path only for the Full display row and is empty for
            // the others.
            _Engine.Variables["IIF_DRIVERSIG"] = display == Display.Full ? "/x.cat" : "";
            var settings = new ParsedSettings(ba, args);

            var e = Record.Exception(() => settings.VerifyPostParse());

            // No exception counts as 0, so all rows share one assertion. Any exception other than
            // Win32Exception fails the IsType check.
            Assert.Equal(expected, e == null ? 0 : Assert.IsType<Win32Exception>(e).NativeErrorCode);
        }
    }
}

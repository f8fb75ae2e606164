/*
 * Tests how BundleInfo reads and writes Burn variables through EngineDouble: enum publication,
 * resolution of booleans, indexed lists, the install folder and versions. The constructor takes
 * the BundleInfo from a newly created BA, so each test's reads and writes go to its own fresh
 * Variables dictionary.
 */
using Xunit;

namespace Intel.Deployment.Bootstrapper.Tests
{
    public class BundleInfoTests
    {
        private readonly EngineDouble _Engine = new EngineDouble();
        private readonly BundleInfo _Bundle;

        public BundleInfoTests()
        {
            // Creating the BA is all it takes for the enum variables checked below to be present.
            _Bundle = _Engine.CreateBA().Bundle;
        }

        [Fact]
        public void Enum_values_are_published_as_variables()
        {
            Assert.Equal((long)IIFAction.Repair, _Engine.Variables["IIFAction_Repair"]);
            Assert.Equal((long)Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full, _Engine.Variables["Display_Full"]);
        }

        /// <summary>
        /// 0L gives false and 7L gives true, whatever the default. "SomeFlag" is not a number, so
        /// it is evaluated as a condition: SomeFlag is 1, so the result is true. "NoFlag" is unset,
        /// so it gives false even with a default of true. An unset Flag returns the default.
        /// </summary>
        [Theory]
        [InlineData(null, false, false)]
        [InlineData(null, true, true)]
        [InlineData(0L, true, false)]
        [InlineData(7L, false, true)]
        [InlineData("SomeFlag", false, true)]
        [InlineData("NoFlag", true, false)]
        public void Booleans_read_numbers_then_conditions_then_the_default(object value, bool defaultValue, bool expected)
        {
            _Engine.Variables["SomeFlag"] = 1L;
            if (value != null)
            {
                _Engine.Variables["Flag"] = value;
            }

            Assert.Equal(expected, _Bundle.GetBoolean("Flag", defaultValue));
        }

        /// <summary>
        /// List_1 is missing and is skipped, not treated as an end. A limit of 2 keeps indexes 0
        /// and 1, so c is dropped. A default limit of 1 keeps only index 0. With no limit at all,
        /// List_200 still falls outside the bound.
        /// </summary>
        [Theory]
        [InlineData(null, null, new[] { "base", "a", "c" })]
        [InlineData(2L, null, new[] { "base", "a" })]
        [InlineData(null, 1L, new[] { "base", "a" })]
        public void Indexed_lists_hold_the_base_and_the_numbered_variables_up_to_the_limit(object limit, object defaultLimit, string[] expected)
        {
            _Engine.Variables["List"] = "base";
            _Engine.Variables["List_0"] = "a";
            _Engine.Variables["List_2"] = "c";
            _Engine.Variables["List_200"] = "beyond";
            if (limit != null)
            {
                _Engine.Variables["List_Limit"] = limit;
            }

            Assert.Equal(expected, _Bundle.GetStringIndexedList("List", null, (long?)defaultLimit));
            // The dictionary form must hold the same number of entries as the list form.
            Assert.Equal(expected.Length, _Bundle.GetStringIndexedDictionary("List", null, (long?)defaultLimit).Count);
        }

        [Fact]
        public void The_install_folder_is_kept_in_msi_form_in_the_reserved_variable()
        {
            // InstallFolder stays null until the reserved variable names the property that holds
            // the folder.
            Assert.Null(_Bundle.InstallFolder);
            _Engine.Variables["IIFReservedVarName_InstallFolder"] = "INSTALLDIR";
            _Engine.Variables["INSTALLDIR"] = "/opt/product";

            // The value is normalized to a full path ending in a directory separator, and that
            // normalized form is written back into INSTALLDIR when read.
            Assert.Equal(Path.GetFullPath("/opt/product") + Path.DirectorySeparatorChar, _Bundle.InstallFolder);
            Assert.Equal(_Bundle.InstallFolder, _Engine.Variables["INSTALLDIR"]);

            // The setter applies the same normalization before storing the value.
            _Bundle.InstallFolder = "/srv/other";
            Assert.Equal(Path.GetFullPath("/srv/other") + Path.DirectorySeparatorChar, _Engine.Variables["INSTALLDIR"]);
        }

        [Fact]
        public void Versions_read_from_strings()
        {
            // The version is stored as a string. It is read through GetVariableVersion's packed
            // form and unpacked into a Version. An unset InstalledVersion gives null.
            _Engine.Variables["WixBundleVersion"] = "1.2.3.4";

            Assert.Equal(new Version(1, 2, 3, 4), _Bundle.Version);
            Assert.Null(_Bundle.InstalledVersion);
        }
    }
}

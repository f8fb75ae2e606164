/*
 * Tests how MupMapping parses a six-field, semicolon-separated variable into OS fields and a
 * destination folder. It also checks that malformed variables are refused and that GetAll gathers
 * the bundle variables into destinations under a production folder.
 */
using Intel.Tools.DeviceManager;
using Xunit;

namespace Intel.Deployment.Bootstrapper.Tests
{
    public class MupMappingTests
    {
        /// <summary>
        /// Fields are trimmed, and a lower-case nt still counts as NT. The fourth field gives
        /// Workstation for 1, Server for Server and Any for bogus. The last two fields are joined
        /// with a hyphen, so win10 and x64 give win10-x64, which is both OSFolder and Destination.
        /// </summary>
        [Theory]
        [InlineData("NT;amd64;10.0;1;win10;x64", true, "amd64", "10.0", OSProductType.Workstation, "win10-x64")]
        [InlineData(" nt ; x86 ; 6.1 ; Server ; win7 ; x86 ", true, "x86", "6.1", OSProductType.Server, "win7-x86")]
        [InlineData("9x;x86;4.10;bogus;w98;x", false, "x86", "4.10", OSProductType.Any, "w98-x")]
        public void Mapping_variables_are_read(string variable, bool nt, string arch, string version, OSProductType productType, string folder)
        {
            var mapping = MupMapping.FromMupMappingVariable(variable);

            Assert.Equal(nt, mapping.OSNT);
            Assert.Equal(arch, mapping.OSArchitecture);
            Assert.Equal(new Version(version), mapping.OSVersion);
            Assert.Equal(productType, mapping.OSProductType);
            Assert.Equal(folder, mapping.OSFolder);
            Assert.Equal(folder, mapping.Destination);
        }

        [Theory]
        [InlineData("NT;amd64;10.0;1;win10", "Too few arguments.")]
        [InlineData("NT;;10.0;1;win10;x64", "The OS information is missing.")]
        [InlineData("NT;x86;6.1;1;;", "The destination folder arguments are missing.")]
        public void Malformed_mappings_are_refused(string variable, string reason)
        {
            // The outer exception names the whole variable, while the inner one carries the
            // specific reason.
            var e = Assert.Throws<Exception>(() => MupMapping.FromMupMappingVariable(variable));

            Assert.Contains(variable, e.Message);
            Assert.Equal(reason, e.InnerException.Message);
        }

        [Fact]
        public void GetAll_puts_each_mapping_under_production()
        {
            var engine = new EngineDouble();
            engine.Variables["IIF_MupMapping"] = "NT;x86;6.1;1;win7;x86";
            engine.Variables["IIF_MupMapping_0"] = "NT;amd64;10.0;1;win10;x64";
            engine.CreateBA();

            // The expected order is IIF_MupMapping first, then IIF_MupMapping_0, each under
            // production inside the full path of /out.
            var mappings = MupMapping.GetAll(new Folder("/out"));

            Assert.Equal(new[] { Path.Combine(Path.GetFullPath("/out"), "production", "win7-x86"), Path.Combine(Path.GetFullPath("/out"), "production", "win10-x64") },
                mappings.Select(m => m.Destination));
        }
    }
}

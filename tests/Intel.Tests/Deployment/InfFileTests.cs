/*
 * Checks InfFile against a small INF text written to a temporary file. One test reads the
 * DriverVer entry of the Version section. The other asks whether the decorations on the
 * Manufacturer line allow installing on a given OS. Write builds the same text around whichever
 * Manufacturer line a case supplies, so only that line differs between cases.
 */
using Intel.Tools.DeviceManager;
using Xunit;

namespace Intel.Deployment.Bootstrapper.Tests
{
    public class InfFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random file name,
        /// and Dispose removes that file.
        /// </summary>
        private readonly string _Path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".inf");

        public void Dispose()
        {
            File.Delete(_Path);
        }

        private InfFile Write(string manufacturer)
        {
            // DriverVer gives its version as the %Ver% token followed by a ; comment, so the
            // expected 26.20.100.6911 can only come from the Strings section.
            File.WriteAllText(_Path, "; a driver\r\n[Version]\r\nSignature=\"$WINDOWS NT$\"\r\nDriverVer = 06/21/2019, %Ver% ; comment\r\n\r\n"
                + "[Manufacturer]\r\n" + manufacturer + "\r\n\r\n[Strings]\r\nMfg = \"Maker; Inc\"\r\nVer = 26.20.100.6911\r\n");
            return new InfFile(_Path);
        }

        [Fact]
        public void DriverVer_gives_the_date_and_version()
        {
            using (var inf = Write("%Mfg% = Models"))
            {
                Assert.Equal(new Version(26, 20, 100, 6911), inf.Version.Version);
                Assert.Equal(new DateTime(2019, 6, 21), inf.Version.Date);
            }
        }

        [Theory]
        [InlineData("%Mfg% = Models, NTamd64.10.0, NTx86", true, "amd64", "10.0", OSProductType.Workstation, true)]
        [InlineData("%Mfg% = Models, NTamd64.10.0", true, "amd64", "6.3", OSProductType.Workstation, false)]
        [InlineData("%Mfg% = Models, NTamd64.10.0", true, "x86", "10.0", OSProductType.Workstation, false)]
        [InlineData("%Mfg% = Models, NTamd64.6.1...\\\r\n  , NT.6.2.0x3", true, "arm64", "6.3", OSProductType.Server, true)]
        [InlineData("%Mfg% = Models, NTamd64.6.2.3", true, "amd64", "10.0", OSProductType.Workstation, false)]
        [InlineData("%Mfg% = Models, NTamd64.6.2.3", true, "amd64", "10.0", OSProductType.Any, true)]
        [InlineData("%Mfg% = Models", true, "x86", "6.1", OSProductType.Workstation, true)]
        [InlineData("%Mfg% = Models", true, "amd64", "6.1", OSProductType.Workstation, false)]
        [InlineData("%Mfg% = Models", false, "x86", "4.10", OSProductType.Any, true)]
        [InlineData("%Mfg% = Models, NTx86", false, "x86", "4.10", OSProductType.Any, false)]
        public void Models_install_on_the_OS_their_decorations_name(string manufacturer, bool nt, string arch, string version, OSProductType productType, bool expected)
        {
            using (var inf = Write(manufacturer))
            {
                Assert.Equal(expected, inf.IsInstallableOnOS(nt, arch, new Version(version), productType));
            }
        }
    }
}

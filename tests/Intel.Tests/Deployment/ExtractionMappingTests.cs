/*
 * Tests ExtractionMapping.GetAll, which reads the IIF_ExtractionMapping variables and matches each
 * one against a Burn manifest. The constructor writes the manifest to UX/manifest.xml in a temp
 * folder and creates a BA on the engine, and Dispose deletes the folder. Each mapping is a
 * semicolon-separated line, and its resolved fields are checked against the expected payload
 * paths, destinations, conditions and OS folder filters.
 */
using Xunit;

namespace Intel.Deployment.Bootstrapper.Tests
{
    public class ExtractionMappingTests : IDisposable
    {
        /// <summary>
        /// Three embedded chain packages live in the attached container as a0 to a2. One package is
        /// external, and one UX payload is addressed by its own Id.
        /// </summary>
        private const string Manifest = @"<BurnManifest xmlns='http://schemas.microsoft.com/wix/2008/Burn'>
  <UX><Payload Id='UxFile' FilePath='tools\readme.txt' Packaging='embedded' /></UX>
  <Chain>
    <MsiPackage Id='DriverMsi'><PayloadRef Id='p1' /></MsiPackage>
    <ExePackage Id='ToolExe'><PayloadRef Id='p2' /></ExePackage>
    <ExePackage Id='NetFxExe' Protocol='netfx4'><PayloadRef Id='p3' /></ExePackage>
    <MsiPackage Id='ExternalMsi'><PayloadRef Id='p4' /></MsiPackage>
  </Chain>
  <Payload Id='p1' FilePath='a0' Packaging='embedded' Container='WixAttachedContainer' />
  <Payload Id='p2' FilePath='a1' Packaging='embedded' Container='WixAttachedContainer' />
  <Payload Id='p3' FilePath='a2' Packaging='embedded' Container='WixAttachedContainer' />
  <Payload Id='p4' FilePath='ext.msi' Packaging='external' />
</BurnManifest>";

        private readonly string _Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly EngineDouble _Engine = new EngineDouble();

        public ExtractionMappingTests()
        {
            Directory.CreateDirectory(Path.Combine(_Dir, "UX"));
            File.WriteAllText(Path.Combine(_Dir, "UX", "manifest.xml"), Manifest);
            // The returned BA is not kept; only its creation on this engine is needed.
            _Engine.CreateBA();
        }

        public void Dispose()
        {
            Directory.Delete(_Dir, true);
        }

        [Fact]
        public void Mappings_find_their_payloads()
        {
            // Fields in order: package Id, resource Id, destination under the output folder, OS
            // folder filter, and condition. The base variable and the numbered ones come back in
            // that order.
            _Engine.Variables["IIF_ExtractionMapping"] = "DriverMsi; Drv.*; drivers; win10.*; IsX64";
            _Engine.Variables["IIF_ExtractionMapping_0"] = "ToolExe";
            _Engine.Variables["IIF_ExtractionMapping_1"] = "UxFile;;docs";
            // The second MUP mapping gives the OS folder WIN10-x64 that the first mapping's filter
            // must match.
            var mups = new List<MupMapping> { MupMapping.FromMupMappingVariable("NT;x86;6.1;1;win7;x86"), MupMapping.FromMupMappingVariable("NT;amd64;10.0;1;WIN10;x64") };

            var mappings = ExtractionMapping.GetAll(_Dir, mups, new Folder("/out"));

            var msi = mappings[0];
            Assert.Equal(ExtractSource.MsiPackage, msi.SourceType);
            // An embedded package resolves to its FilePath under AttachedContainer in the
            // extraction folder.
            Assert.Equal(Path.Combine(_Dir, "AttachedContainer", "a0"), msi.SourceFile);
            Assert.Equal("Drv.*", msi.ResourceId);
            Assert.Equal(Path.Combine(Path.GetFullPath("/out"), "drivers"), msi.Destination);
            Assert.Equal("IsX64", msi.Condition);
            // The filter "win10.*" keeps only WIN10-x64, so matching ignores case.
            Assert.Equal(new[] { "WIN10-x64" }, msi.MupMappings.Select(m => m.OSFolder));

            var exe = mappings[1];
            Assert.Equal(ExtractSource.ExePackage, exe.SourceType);
            Assert.Equal(Path.Combine(_Dir, "AttachedContainer", "a1"), exe.SourceFile);
            // Without a destination, the output folder itself is used. The condition defaults to
            // "1", and with no filter both MUP mappings are kept.
            Assert.Equal(Path.GetFullPath("/out"), exe.Destination);
            Assert.Equal("1", exe.Condition);
            Assert.Equal(2, exe.MupMappings.Count);

            var ux = mappings[2];
            Assert.Equal(ExtractSource.UXPayload, ux.SourceType);
            // A UX payload resolves under UX with its FilePath unchanged, backslash included.
            Assert.Equal(Path.Combine(_Dir, "UX", @"tools\readme.txt"), ux.SourceFile);
        }

        /// <summary>
        /// Rows: an ExePackage with a protocol and an Id absent from the manifest are both refused
        /// as not an MsiPackage. An external payload is refused, and so is a blank Id.
        /// </summary>
        [Theory]
        [InlineData("NetFxExe", "must identify an MsiPackage")]
        [InlineData("Unknown", "must identify an MsiPackage")]
        [InlineData("ExternalMsi", "Only embedded packages")]
        [InlineData(" ;x", "Id not specified")]
        public void Unsupported_mappings_are_refused(string mapping, string reason)
        {
            _Engine.Variables["IIF_ExtractionMapping"] = mapping;

            // Assert.Throws<Exception> needs exactly the Exception type; a subclass would fail the
            // test. No MUP mappings are passed here.
            var e = Assert.Throws<Exception>(() => ExtractionMapping.GetAll(_Dir, null));

            Assert.Contains(reason, e.Message);
        }
    }
}

/*
 * Tests ResourceStrings with a dictionary-backed resource manager added in the constructor. It
 * covers lookup across resource managers, expansion of {#Id} references, payload files beside the
 * assembly chosen by UI culture, ids taken from bundle variables, and searching by key or value.
 * Dispose puts back the UI culture and removes the files the tests write.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Intel.Deployment.Bootstrapper.Tests
{
    public class ResourceStringsTests : IDisposable
    {
        /// <summary>A resource manager over a dictionary.</summary>
        private sealed class DictionaryResourceManager : ResourceManager
        {
            private readonly Hashtable _Strings;

            public DictionaryResourceManager(Hashtable strings)
            {
                _Strings = strings;
            }

            /// <summary>
            /// Ignores the culture and returns null for an unknown name, since the Hashtable
            /// indexer gives null for a missing key.
            /// </summary>
            public override string GetString(string name, CultureInfo culture)
            {
                return _Strings[name] as string;
            }

            /// <summary>
            /// Every culture gets the same set, built over the whole table through Reader.
            /// </summary>
            public override ResourceSet GetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
            {
                return new ResourceSet(new Reader(_Strings));
            }

            /// <summary>
            /// Only enumerates the table. Close and Dispose do nothing because the table belongs to
            /// the manager.
            /// </summary>
            private sealed class Reader : IResourceReader
            {
                private readonly Hashtable _Table;
                public Reader(Hashtable table) { _Table = table; }
                public IDictionaryEnumerator GetEnumerator() { return _Table.GetEnumerator(); }
                IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
                public void Close() { }
                public void Dispose() { }
            }
        }

        /// <summary>
        /// Payload files are expected in the folder of the assembly that holds ResourceStrings, so
        /// WritePayload writes there.
        /// </summary>
        private static readonly string ManifestFolder = Path.GetDirectoryName(typeof(ResourceStrings).Assembly.Location);

        private readonly CultureInfo _Culture = Thread.CurrentThread.CurrentUICulture;
        private readonly EngineDouble _Engine = new EngineDouble();
        private readonly List<string> _Files = new List<string>();

        public ResourceStringsTests()
        {
            _Engine.CreateBA();
            // Rs_Greeting reaches Rs_First through Rs_Name, two references deep. Rs_LoopA and
            // Rs_LoopB refer to each other.
            ResourceStrings.AddResourceManager(new DictionaryResourceManager(new Hashtable
            {
                { "Rs_Greeting", "Hello {#Rs_Name}, {#Rs_Place}" },
                { "Rs_Name", "{#Rs_First} Smith" },
                { "Rs_First", "Jo" },
                { "Rs_Place", "here" },
                { "Rs_LoopA", "a {#Rs_LoopB}" },
                { "Rs_LoopB", "b {#Rs_LoopA}" },
                { "Button_Next", "Onward" }
            }), givePriority: false);
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = _Culture;
            // Only the files are deleted; the de folder made by WritePayload stays.
            _Files.ForEach(File.Delete);
        }

        private void WritePayload(string relativePath, string text)
        {
            var path = Path.Combine(ManifestFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            _Files.Add(path);
        }

        [Fact]
        public void Strings_come_from_the_resource_managers_in_order()
        {
            Assert.Equal("Jo Smith", ResourceStrings.GetString("Rs_Name"));
            Assert.Equal("Onward", ResourceStrings.GetString("Button_Next"));
            Assert.Equal("Cancel", Resource.ResourceManager.GetString("Button_Cancel"));
        }

        [Fact]
        public void Ids_in_strings_are_expanded_and_loops_give_null()
        {
            // Rs_Greeting expands Rs_Name, which in turn expands Rs_First. Rs_LoopA leads back to
            // itself through Rs_LoopB and gives null.
            Assert.Equal("Hello Jo Smith, here", ResourceStrings.GetString("Rs_Greeting"));
            Assert.Null(ResourceStrings.GetString("Rs_LoopA"));
        }

        [Fact]
        public void Payload_files_are_read_plain_then_by_culture_and_its_parents()
        {
            WritePayload("rs_plain.txt", "plain text");
            WritePayload(Path.Combine("de", "rs_localized.txt"), "Deutsch");
            // de-AT has no folder of its own, so rs_localized.txt is found only through the parent
            // culture de.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-AT");

            Assert.Equal("plain text", ResourceStrings.GetString("rs_plain.txt"));
            Assert.Equal("Deutsch", ResourceStrings.GetString("rs_localized.txt"));
            Assert.Null(ResourceStrings.GetString("rs_missing.txt"));
        }

        /// <summary>
        /// The variable is ResourceString_ plus the identifier, unless the identifier already has
        /// that prefix. Its value is a string id, and an id that no manager knows comes back as
        /// written.
        /// </summary>
        [Theory]
        [InlineData("Rs_Banner", "ResourceString_Rs_Banner", "Rs_First", "Jo")]
        [InlineData("ResourceString_Rs_Title", "ResourceString_Rs_Title", "Rs_Place", "here")]
        [InlineData("Rs_Literal", "ResourceString_Rs_Literal", "Unknown_Id", "Unknown_Id")]
        public void Localization_ids_come_from_bundle_variables(string identifier, string variable, string locId, string expected)
        {
            _Engine.Variables[variable] = locId;

            Assert.Equal(expected, ResourceStrings.GetString(identifier));
        }

        [Fact]
        public void Strings_are_found_by_key_or_value()
        {
            // Keys are sorted because Hashtable enumeration order is not fixed.
            Assert.Equal(new[] { "Rs_LoopA", "Rs_LoopB" }, ResourceStrings.FindStringsByKey("^Rs_Loop").Keys.OrderBy(k => k));
            Assert.Equal(new[] { "Rs_First" }, ResourceStrings.FindStringsByValue(value => value == "Jo").Keys);
        }
    }
}

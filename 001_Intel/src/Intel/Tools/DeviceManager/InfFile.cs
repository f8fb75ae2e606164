/*
 * A driver setup information (INF) file: its sections, the [Version] section's DriverVer, and
 * whether the models of its [Manufacturer] section install on a given OS. Model sections are
 * picked by their TargetOSVersion decorations, NT[Architecture][.Major[.Minor[.ProductType]]]:
 * the architecture must match, the version be at most the OS version and the product type the
 * same. An undecorated models section serves x86 and non-NT systems only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Intel.Tools.DeviceManager
{
    /// <summary>Product types of Windows, as in TargetOSVersion decorations (VER_NT_*).</summary>
    public enum OSProductType
    {
        /// <summary>
        /// Any turns off the product-type check in DecorationMatches.
        /// </summary>
        Any = 0,
        Workstation = 1,
        DomainController = 2,
        Server = 3
    }

    /// <summary>The DriverVer entry of an INF file: the driver's date and version.</summary>
    public class DriverVer
    {
        public DriverVer(DateTime? date, Version version)
        {
            Date = date;
            Version = version;
        }

        public DateTime? Date { get; private set; }
        public Version Version { get; private set; }

        public static DriverVer Parse(string value)
        {
            var parts = value.Split(',').Select(part => part.Trim()).ToArray();
            DateTime date;
            DateTime? parsedDate = null;
            if (DateTime.TryParseExact(parts[0], new[] { "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                parsedDate = date;
            }
            Version version = parts.Length > 1 && parts[1].Length > 0 ? new Version(parts[1]) : null;
            return new DriverVer(parsedDate, version);
        }
    }

    public class InfFile : IDisposable
    {
        /// <summary>
        /// Maps each section name, compared without case, to its content lines; null after Dispose.
        /// </summary>
        private Dictionary<string, List<string>> _Sections;

        public InfFile(string path)
        {
            FullName = Path.GetFullPath(path);
            // The file is read whole in the system's default ANSI code page and parsed once; it is
            // not held open afterwards.
            _Sections = Parse(File.ReadAllLines(FullName, Encoding.Default));
        }

        public string FullName { get; private set; }

        /// <summary>The [Version] section's DriverVer, or null when it has none.</summary>
        public DriverVer Version
        {
            get
            {
                string value = GetValue("Version", "DriverVer");
                return value == null ? null : DriverVer.Parse(value);
            }
        }

        /// <summary>
        /// Walks each [Manufacturer] entry and returns true at the first one whose models fit the
        /// OS. For "%Mfg% = Models, NTamd64, NTx86.6.1" the decorations are NTamd64 and NTx86.6.1,
        /// and on amd64 NT the first one matches.
        /// </summary>
        public bool IsInstallableOnOS(bool osNT, string osArchitecture, Version osVersion, OSProductType osProductType)
        {
            foreach (var entry in GetEntries("Manufacturer"))
            {
                // Skip(1) drops the models section name, and blank decorations left by stray
                // commas are ignored.
                var decorations = entry.Value.Split(',').Skip(1).Select(d => d.Trim()).Where(d => d.Length > 0).ToList();

                if (!decorations.Any())
                {
                    if (!osNT || String.Equals(osArchitecture, "x86", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                else if (osNT && decorations.Any(d => DecorationMatches(d, osArchitecture, osVersion, osProductType)))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool DecorationMatches(string decoration, string osArchitecture, Version osVersion, OSProductType osProductType)
        {
            if (!decoration.StartsWith("NT", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            var parts = decoration.Substring(2).Split('.');
            // An empty architecture, as in "NT.6.1", matches every architecture.
            if (parts[0].Length > 0 && !String.Equals(parts[0], osArchitecture, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            int major = parts.Length > 1 && parts[1].Length > 0 ? ParseNumber(parts[1]) : 0;
            int minor = parts.Length > 2 && parts[2].Length > 0 ? ParseNumber(parts[2]) : 0;
            // Only major.minor are compared, so an OS of 10.0 with any build meets a 10.0
            // decoration; a null osVersion skips this check.
            if (osVersion != null && new Version(major, minor) > new Version(osVersion.Major, Math.Max(osVersion.Minor, 0)))
            {
                return false;
            }

            // The product type may be decimal or 0x-hex, and an osProductType of Any accepts every
            // decoration.
            if (parts.Length > 3 && parts[3].Length > 0 && osProductType != OSProductType.Any
                && ParseNumber(parts[3]) != (int)osProductType)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both "0x3" and "3" give 3; text that is neither throws.
        /// </summary>
        private static int ParseNumber(string text)
        {
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? Convert.ToInt32(text.Substring(2), 16)
                : Int32.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keys are compared without case and the first matching line wins; the result is null when
        /// the section or the key is missing.
        /// </summary>
        public string GetValue(string section, string key)
        {
            return GetEntries(section).Where(e => String.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase))
                .Select(e => e.Value).FirstOrDefault();
        }

        /// <summary>The key = value lines of a section, with %strings% replaced from [Strings].</summary>
        public IEnumerable<KeyValuePair<string, string>> GetEntries(string section)
        {
            // Because this is an iterator, the lookup runs only when the result is enumerated.
            List<string> lines;
            if (_Sections == null || !_Sections.TryGetValue(section, out lines))
            {
                yield break;
            }
            foreach (var line in lines)
            {
                int equals = line.IndexOf('=');
                // A line without '=' becomes a key with an empty value.
                string key = equals < 0 ? line : line.Substring(0, equals);
                string value = equals < 0 ? String.Empty : line.Substring(equals + 1);
                yield return new KeyValuePair<string, string>(Expand(key.Trim()), Expand(value.Trim()));
            }
        }

        private string Expand(string text)
        {
            // Expands in a single pass. %Mfg% becomes the [Strings] value of Mfg without its
            // surrounding quotes, an unknown token stays as written, and replaced text is not
            // expanded again.
            return Regex.Replace(text, "%([^%]+)%", match =>
            {
                string value = GetString(match.Groups[1].Value);
                return value == null ? match.Value : value.Trim('"');
            });
        }

        private string GetString(string token)
        {
            List<string> lines;
            if (!_Sections.TryGetValue("Strings", out lines))
            {
                return null;
            }
            // Splitting only at the first '=' keeps values that contain '=' whole; the first
            // matching token wins.
            return lines.Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2 && String.Equals(pair[0].Trim(), token, StringComparison.OrdinalIgnoreCase))
                .Select(pair => pair[1].Trim()).FirstOrDefault();
        }

        private static Dictionary<string, List<string>> Parse(IEnumerable<string> rawLines)
        {
            var sections = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            List<string> current = null;
            string pending = String.Empty;

            foreach (var rawLine in rawLines)
            {
                // The comment is stripped before the continuation check, so a backslash placed
                // before a ';' comment still continues the line.
                string line = pending + StripComment(rawLine).Trim();
                pending = String.Empty;

                if (line.EndsWith("\\"))
                {
                    // The pieces are joined without a space, so "Models = a,\" followed by
                    // "NTamd64" gives "Models = a,NTamd64".
                    pending = line.Substring(0, line.Length - 1);
                    continue;
                }
                if (line.Length == 0)
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    // A repeated section header appends to the same list, and lines before the
                    // first header are dropped.
                    if (!sections.TryGetValue(name, out current))
                    {
                        sections[name] = current = new List<string>();
                    }
                }
                else if (current != null)
                {
                    current.Add(line);
                }
            }
            return sections;
        }

        private static string StripComment(string line)
        {
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (line[i] == ';' && !quoted)
                {
                    // A ';' inside double quotes is kept, so "Desc = "a;b" ; note" leaves "Desc =
                    // "a;b" ".
                    return line.Substring(0, i);
                }
            }
            return line;
        }

        public void Dispose()
        {
            // After Dispose, GetEntries yields nothing and Version is null.
            _Sections = null;
        }
    }
}

/*
 * Implements IBootstrapperEngine in memory for tests. Variables live in one dictionary, with
 * numbers stored as long and strings and versions stored as strings, so any variable can be read
 * as a string through ToString. The string getters follow a size-query protocol: when there is no
 * buffer or it is too small, they return E_MOREDATA and set cch to the needed length. Detect, Plan
 * and Apply do nothing, Log appends to Logged, and Quit records its code. CreateBA uses reflection
 * to connect a BA to this engine.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Intel.Deployment.Bootstrapper.Tests
{
    /// <summary>
    /// An IBootstrapperEngine that keeps Burn variables in memory, as the engine does: every
    /// variable reads as a string, numbers and versions also as such.
    /// </summary>
    internal sealed class EngineDouble : IBootstrapperEngine
    {
        /// <summary>
        /// Result codes the getters return for a missing variable, a buffer that is too small, and
        /// a value that is not a number.
        /// </summary>
        private const int E_NOTFOUND = unchecked((int)0x80070490);
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_INVALIDARG = unchecked((int)0x80070057);

        /// <summary>
        /// Tests seed and inspect this directly. The setters below store long or string values.
        /// </summary>
        public readonly Dictionary<string, object> Variables = new Dictionary<string, object>();
        public readonly List<string> Logged = new List<string>();

        public void GetPackageCount(out int pcPackages) { pcPackages = 0; }

        /// <summary>
        /// A stored long is returned as is, and a string is parsed: "42" gives 42, while "abc"
        /// gives E_INVALIDARG with value 0. A missing name gives E_NOTFOUND.
        /// </summary>
        public int GetVariableNumeric(string name, out long value)
        {
            value = 0;
            if (!Variables.TryGetValue(name, out var v)) return E_NOTFOUND;
            if (v is long l) { value = l; return 0; }
            return long.TryParse(v.ToString(), out value) ? 0 : E_INVALIDARG;
        }

        public int GetVariableString(string name, IntPtr pValue, ref int cch)
        {
            if (!Variables.TryGetValue(name, out var v)) return E_NOTFOUND;
            var s = v.ToString();
            // The buffer must hold the text plus a terminating NUL, so cch must be greater than
            // the length. For "abc", cch 3 returns E_MOREDATA with cch set to 3, while cch 4
            // copies the text. A null pointer is a pure size query.
            if (pValue == IntPtr.Zero || cch <= s.Length) { cch = s.Length; return E_MOREDATA; }
            // The terminating NUL is copied with the text, as UTF-16 chars.
            var chars = (s + "\0").ToCharArray();
            Marshal.Copy(chars, 0, pValue, chars.Length);
            cch = s.Length;
            return 0;
        }

        public int GetVariableVersion(string name, out long value)
        {
            value = 0;
            if (!Variables.TryGetValue(name, out var v) || !Version.TryParse(v.ToString(), out var version)) return E_NOTFOUND;
            value = ((long)version.Major << 48) | ((long)Math.Max(version.Minor, 0) << 32) | ((long)Math.Max(version.Build, 0) << 16) | (long)Math.Max(version.Revision, 0);
            return 0;
        }

        public int FormatString(string wzIn, StringBuilder wzOut, ref int cch)
        {
            // Each [Name] is replaced by that variable's text, and unknown names become empty.
            // With A set to 1, "[A]-x" formats to "1-x".
            return Copy(Regex.Replace(wzIn, @"\[([^\]]+)\]", m => Variables.TryGetValue(m.Groups[1].Value, out var v) ? v.ToString() : ""), wzOut, ref cch);
        }

        /// <summary>
        /// Escaping returns the input unchanged, under the same buffer rules.
        /// </summary>
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int cch) { return Copy(wzIn, wzOut, ref cch); }

        private static int Copy(string s, StringBuilder wzOut, ref int cch)
        {
            // Same size rule as GetVariableString. A null builder, or a cch no larger than the
            // length, returns E_MOREDATA with the needed length.
            if (wzOut == null || cch <= s.Length) { cch = s.Length; return E_MOREDATA; }
            wzOut.Clear().Append(s);
            cch = s.Length;
            return 0;
        }

        /// <summary>Conditions: a number (true when not 0), or a variable name (true when set and not 0 or empty).</summary>
        public void EvaluateCondition(string condition, out bool result)
        {
            condition = condition.Trim();
            // A numeric condition is true unless it is 0. Anything else is taken whole as a
            // variable name, so conditions with operators read as names that are never set and
            // give false.
            if (long.TryParse(condition, out var n)) { result = n != 0; return; }
            result = Variables.TryGetValue(condition, out var v) && v.ToString() != "0" && v.ToString() != "";
        }

        public void Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel level, string message) { Logged.Add(level + ": " + message); }
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { pnResult = 0; }
        public void SendEmbeddedProgress(int p, int o, out int pnResult) { pnResult = 0; }
        public void SetUpdate(string l, string d, long q, UpdateHashType h, byte[] r, int c) { }
        public void SetLocalSource(string a, string b, string c) { }
        public void SetDownloadSource(string a, string b, string c, string d, string e) { }
        public void SetVariableNumeric(string name, long value) { Variables[name] = value; }
        /// <summary>
        /// Reads a NUL-terminated UTF-16 string from the pointer.
        /// </summary>
        public void SetVariableString(string name, IntPtr value) { Variables[name] = Marshal.PtrToStringUni(value); }
        public void SetVariableVersion(string name, long v) { Variables[name] = new Version((int)(v >> 48), (int)(v >> 32 & 0xFFFF), (int)(v >> 16 & 0xFFFF), (int)(v & 0xFFFF)).ToString(); }
        public void CloseSplashScreen() { }
        public void Detect(IntPtr hwndParent) { }
        public void Plan(LaunchAction action) { }
        public int Elevate(IntPtr hwndParent) { return 0; }
        public void Apply(IntPtr hwndParent) { }
        /// <summary>
        /// Stays null until Quit is called.
        /// </summary>
        public int? QuitCode;
        public void Quit(int dwExitCode) { QuitCode = dwExitCode; }
        public void LaunchApprovedExe(IntPtr h, string id, string args, int timeout) { }

        /// <summary>Creates a BA (which becomes BA.Current) on this engine with the given command.</summary>
        public BA CreateBA(LaunchAction action = LaunchAction.Install, Display display = Display.Full, Restart restart = Restart.Prompt)
        {
            return CreateBA<BA>(action, display, restart);
        }

        public T CreateBA<T>(LaunchAction action = LaunchAction.Install, Display display = Display.Full, Restart restart = Restart.Prompt) where T : BA, new()
        {
            // Engine is built through a non-public constructor that takes this double, so its
            // calls land here.
            var engine = (Engine)Activator.CreateInstance(typeof(Engine), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);
            // Holding the Command as object keeps every reflection write on the same instance.
            // This matters if Command is a value type, where writing to a copy would be lost.
            object command = new Command();
            SetField(command, "action", action);
            SetField(command, "display", display);
            SetField(command, "restart", restart);
            var ba = new T();
            // Engine and Command are assigned through reflection on BootstrapperApplication.
            typeof(BootstrapperApplication).GetProperty("Engine").SetValue(ba, engine);
            typeof(BootstrapperApplication).GetProperty("Command").SetValue(ba, (Command)command);
            // The BundleInfo wraps the same Engine, so it reads and writes this double's
            // Variables.
            ba.Bundle = new BundleInfo(engine);
            return ba;
        }

        private static void SetField(object boxed, string name, object value)
        {
            // The field is looked up by name among the non-public instance fields. A name that
            // does not match returns null, and the call then throws NullReferenceException.
            typeof(Command).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(boxed, value);
        }
    }
}

/*
 * File-system helpers: a folder by its full path, a temporary folder deleted with its contents
 * when disposed, path equivalence, and quoting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Intel
{
    /// <summary>
    /// Holds a folder's absolute path; Dispose does nothing here, so only TempFolder removes
    /// anything.
    /// </summary>
    public class Folder : IDisposable
    {
        public Folder(string path)
        {
            FullName = Path.GetFullPath(path);
        }

        public string FullName { get; private set; }

        public virtual void Dispose()
        {
        }
    }

    public class TempFolder : Folder
    {
        private TempFolder(string path) : base(path)
        {
            Directory.CreateDirectory(FullName);
        }

        /// <summary>
        /// Makes a new folder with a random name under the user's temp path; the folder exists as
        /// soon as the object does.
        /// </summary>
        public static TempFolder Create()
        {
            return new TempFolder(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        }

        /// <summary>
        /// Deletes the folder with all its contents if it still exists. A failure, such as a file
        /// in use, is logged rather than thrown, so Dispose can run from cleanup handlers.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                if (Directory.Exists(FullName))
                {
                    Directory.Delete(FullName, true);
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
            }
        }
    }

    public static class PathComparer
    {
        /// <summary>
        /// True when both paths name the same file: full paths compared without case and
        /// without trailing separators.
        /// </summary>
        public static bool IsEquivalent(string path1, string path2)
        {
            return String.Equals(Normalize(path1), Normalize(path2), StringComparison.OrdinalIgnoreCase);
        }

        internal static string Normalize(string path)
        {
            // GetFullPath resolves a relative path against the current directory, and the trim
            // makes "C:\Temp\" and "c:\temp" compare equal.
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }

    public static class PathExtensions
    {
        public static IEnumerable<string> DistinctPaths(this IEnumerable<string> paths)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Keeps the first of each group of equivalent paths, in input order, and yields it as
            // given rather than normalized.
            return paths.Where(path => seen.Add(PathComparer.Normalize(path)));
        }

        public static string WithQuotes(this string text)
        {
            return "\"" + text + "\"";
        }
    }
}

namespace Intel.IO
{
    public static class _Path
    {
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }
    }
}

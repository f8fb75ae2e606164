/*
 * Opens items in the Windows shell for the UI. LaunchUrl hands a URI to its default handler while
 * showing a wait cursor. LaunchExplorer opens a folder directly or, for any other path, shows the
 * path's parent in Explorer with the item selected. LaunchUrl lets start failures reach the
 * caller, whereas LaunchExplorer only logs them.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using System.Security.Principal;
using System.Security.Cryptography;

namespace Intel.Deployment.Bootstrapper
{
    public static class Helper
    {
        public static void LaunchUrl(string uri, Window window)
        {
            Cursor oldCursor = window.Cursor;
            // The finally block puts the previous cursor back even if Start throws.
            window.Cursor = Cursors.Wait;
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = uri;
                    // Shell execution lets a URL or document path open in its registered handler
                    // instead of being run as an executable.
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.Verb = "open";
                    Log.WriteLine("Launching: " + uri);
                    process.Start();
                }
            }
            finally
            {
                window.Cursor = oldCursor;
            }
        }

        public static void LaunchExplorer(string filepath)
        {
            try
            {
                if (Directory.Exists(filepath))
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = filepath;
                        process.StartInfo.UseShellExecute = true;
                        process.StartInfo.Verb = "open";
                        Log.WriteLine("Openning folder: " + filepath);
                        process.Start();
                    }
                }
                else
                {
                    // Any path that is not an existing directory, whether a file or a missing
                    // path, goes to Explorer's /select switch. That switch opens the containing
                    // folder and highlights the item.
                    string fileName = "explorer.exe";
                    string argument = "/select, " + filepath.WithQuotes();
                    ProcessStartInfo startInfo = new ProcessStartInfo(fileName, argument);
                    startInfo.UseShellExecute = true;
                    Log.WriteLine("Openning folder containing: " + filepath);
                    Process.Start(startInfo)?.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.WriteException(ex);
            }
        }
    }
}

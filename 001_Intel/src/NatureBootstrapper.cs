/*
 * Downloads a zip archive from the URL given as the first argument, or from a built-in default,
 * into a Nature folder on the user's desktop. It then unpacks every entry into that same folder.
 * Progress and any failure are printed to the console, and the program waits for a key before
 * restoring the console colours.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;

class NatureBootstrapper
{
    static void Main(string[] args)
    {
        string url = args.Length > 0 ? args[0] : "https://github.com/example-user/Nature/raw/main/Nature.zip";
        string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        string natureFolder = Path.Combine(desktopPath, "Nature");

        // Create Nature folder if it doesn't exist
        if (!Directory.Exists(natureFolder))
        {
            Directory.CreateDirectory(natureFolder);
        }

        string zipPath = Path.Combine(natureFolder, "Nature.zip");
        string extractPath = natureFolder;

        Console.ForegroundColor = ConsoleColor.Gray;
        Console.BackgroundColor = ConsoleColor.Black;
        Console.Clear();

        Console.WriteLine("Nature Bootstrapper\n");

        try
        {
            Console.WriteLine("Downloading Nature.zip...");
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(url, zipPath);
            }
            Console.WriteLine("Download complete.");

            Console.WriteLine("Extracting files...");
            // Files from an earlier run are overwritten; each entry must stay inside the folder.
            string folderPrefix = Path.GetFullPath(extractPath) + Path.DirectorySeparatorChar;
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string entryPath = Path.GetFullPath(Path.Combine(extractPath, entry.FullName));
                    // GetFullPath resolves ".." segments, so an entry such as "../x.txt" becomes
                    // Desktop\x.txt. That path lacks the prefix Desktop\Nature\, so the entry is
                    // rejected here.
                    if (!entryPath.StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new IOException("The entry " + entry.FullName + " lies outside " + extractPath);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(entryPath, true);
                    }
                }
            }
            Console.WriteLine("Extraction complete.");
        }
        catch (Exception ex)
        {
            // A rejected entry also lands here and stops extraction, but files already extracted
            // are left in place.
            Console.WriteLine($"An error occurred: {ex.Message}");
        }

        Console.WriteLine("\nPress any key to exit...");
        Console.ReadKey();
        Console.ResetColor();
    }
}

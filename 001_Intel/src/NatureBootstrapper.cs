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
            ZipFile.ExtractToDirectory(zipPath, extractPath);
            Console.WriteLine("Extraction complete.");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"An error occurred: {ex.Message}");
        }

        Console.WriteLine("\nPress any key to exit...");
        Console.ReadKey();
        Console.ResetColor();
    }
}

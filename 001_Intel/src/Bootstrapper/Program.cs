/*
 * Prepares a Velocity folder, downloads a zip package and extracts it there. Main clears old
 * contents, resolves the package address and starts an asynchronous download. The progress handler
 * updates the window title. The completion handler unpacks the zip or reports a failure, then
 * completes the shared finished task so Main can return.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.ComponentModel;
using System.Threading.Tasks;

namespace BootStrapper
{
    class Program
    {
        static VelocityConsole console = new VelocityConsole();

        /// <summary>
        /// Default address used when no argument is given; its response body is read as the zip's
        /// URL, not as the zip itself.
        /// </summary>
        static readonly string Download = "https://downloads.example/loader/latest";

        /// <summary>
        /// Signalled only by the completion handler; Main awaits it to keep the process alive
        /// during the download.
        /// </summary>
        static readonly TaskCompletionSource<bool> finished = new TaskCompletionSource<bool>();

        static async Task Main(string[] args)
        {
            // Below version 6.2 only a message is printed and cleanup is skipped; the download
            // below still runs.
            if (Environment.OSVersion.Version < new Version(6, 2))
            {
                Console.WriteLine("Windows7 is not Supported because its outdated and no longer gets security updates from microsoft!");
            }
            else
            {
                if (Directory.Exists("Velocity"))
                {
                    foreach (var directory in Directory.GetDirectories("Velocity"))
                    {
                        // Every subfolder except Scripts is removed, so Scripts and its contents
                        // survive.
                        if (new DirectoryInfo(directory).Name != "Scripts")
                        {
                            foreach (var file in Directory.GetFiles(directory))
                            {
                                File.Delete(file);
                            }
                            Directory.Delete(directory, true);
                        }
                    }
                    foreach (var file in Directory.GetFiles("Velocity"))
                    {
                        File.Delete(file);
                    }
                }
                else if (File.Exists("Velocity.zip"))
                {
                    // When there is no folder, a leftover zip is removed and an empty Velocity
                    // folder is created for extraction.
                    File.Delete("Velocity.zip");
                    Directory.CreateDirectory("Velocity");
                }
            }
            Console.WriteLine("Downloading...");
            WebClient client = new WebClient();
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            client.DownloadFileCompleted += Client_DownloadFileCompleted;
            // DownloadString blocks until the address text arrives; only the file download itself
            // is asynchronous.
            client.DownloadFileAsync(new Uri(client.DownloadString(args.Length > 0 ? args[0] : Download)), Directory.GetCurrentDirectory() + @"\Velocity.zip");
            await finished.Task;
            Console.WriteLine("Done!");
            await Task.Delay(1000);
        }
        private static async void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled == true)
            {
                console.setColor(ConsoleColor.Red);
                console.smoothWrite("Download has been cancelled!");
                // Waits for a key so the message stays visible before Main resumes.
                Console.ReadKey();
            }
            else if (e.Error != null)
            {
                console.setColor(ConsoleColor.Red);
                console.smoothWrite("Download has found an error!");
                Console.ReadKey();
            }
            else
            {
                Console.WriteLine("Unpacking...");
                ZipFile.ExtractToDirectory("Velocity.zip", "Velocity");
                await Task.Delay(4000);
                Console.WriteLine("Starting...");
            }
            // Reached in all three branches, so Main finishes after a cancel, an error or a
            // success.
            finished.SetResult(true);
        }

        private static void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Example: at 40% the title shows 60% left.
            Console.Title = $"Velocity - Download: {e.ProgressPercentage}% | Bytes: {e.BytesReceived} | Value To Download Left: {100 - e.ProgressPercentage}% | Total Bytes To Recieve: {e.TotalBytesToReceive}";
        }
    }
}

/*
 * Runs console programs as child processes under mono and checks the files they leave on disk and
 * the text they print. A LoopbackServer serves their downloads, and each test gets a fresh temp
 * folder from NewFolder. A test registers payloads on the server by name, often archives built in
 * memory by Zip, runs the program with a server URL, then inspects the folder and the captured
 * output. Two further tests call Logger and InterfaceLoad in process.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using Bootstrapper;
using Xunit;

public class ConsoleProgramTests
{
    /// <summary>
    /// Builds a zip archive in memory with one entry called name that holds text, and returns its
    /// bytes for the server to serve.
    /// </summary>
    static byte[] Zip(string name, string text)
    {
        var stream = new MemoryStream();
        // The true argument (leaveOpen) keeps the MemoryStream usable after the archive is
        // disposed. ToArray runs only after the using block ends, because disposing the archive is
        // what writes its final records.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
            writer.Write(text);
        return stream.ToArray();
    }

    static string RunUnderMono(string exe, string argument, string workingDirectory, string home = null)
    {
        // The exe path is taken from the test output folder and quoted, so a folder name with
        // spaces stays one argument. The URL argument is appended unquoted.
        var start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, exe)}\" {argument}")
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        // MONO_IOMAP=all asks mono to map Windows-style paths, with backslashes and any letter
        // case, onto the file system.
        start.Environment["MONO_IOMAP"] = "all";
        // Overriding HOME moves the program's home-relative folders, such as Desktop, inside the
        // temp folder the test can inspect and discard.
        if (home != null)
            start.Environment["HOME"] = home;
        using var process = Process.Start(start);
        // A line is written and stdin is closed, so a program that reads input before exiting gets
        // a line or end-of-stream instead of waiting forever.
        process.StandardInput.WriteLine("x");
        process.StandardInput.Close();
        // Output is read to the end before waiting for exit, so a full output pipe cannot stall
        // the child while the test waits on it.
        string output = process.StandardOutput.ReadToEnd();
        // Waits at most 60000 ms, that is 60 s, so a hung program fails the assertion instead of
        // blocking the test run.
        Assert.True(process.WaitForExit(60000));
        return output;
    }

    /// <summary>
    /// Creates a uniquely named folder under the temp path and returns its full path. The folders
    /// are not deleted afterwards.
    /// </summary>
    static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    [Fact]
    public void NatureBootstrapper_DownloadsAndExtractsIntoDesktopNature()
    {
        using var server = new LoopbackServer();
        server.Add("Nature.zip", Zip("tree.txt", "leaf"));
        string home = NewFolder();

        // The same folder serves as working directory and HOME, so Desktop/Nature is expected
        // directly under it.
        string output = RunUnderMono("NatureBootstrapper.exe", server.Address + "Nature.zip", home, home);

        string nature = Path.Combine(home, "Desktop", "Nature");
        Assert.True(File.Exists(Path.Combine(nature, "Nature.zip")));
        Assert.Equal("leaf", File.ReadAllText(Path.Combine(nature, "tree.txt")));
        // The four messages must appear in this order, each followed by a bare \n.
        Assert.Contains("Downloading Nature.zip...\nDownload complete.\nExtracting files...\nExtraction complete.", output);

        // The second run gets an archive with different content, and the test expects it to
        // overwrite tree.txt in the existing Nature folder.
        server.Add("Nature.zip", Zip("tree.txt", "bud"));
        output = RunUnderMono("NatureBootstrapper.exe", server.Address + "Nature.zip", home, home);

        Assert.Equal("bud", File.ReadAllText(Path.Combine(nature, "tree.txt")));
        Assert.Contains("Extraction complete.", output);
    }

    [Fact]
    public void NatureBootstrapper_ReportsAFailedDownload()
    {
        using var server = new LoopbackServer();
        string home = NewFolder();

        // Nothing is registered on the server, so the download request has no payload to return.
        string output = RunUnderMono("NatureBootstrapper.exe", server.Address + "Nature.zip", home, home);

        Assert.Contains("An error occurred: ", output);
        Assert.DoesNotContain("Download complete.", output);
    }

    [Fact]
    public void Loader_ClearsVelocityAndUnpacksThePackageItIsPointedAt()
    {
        using var server = new LoopbackServer();
        // The "latest" resource returns, as ASCII text, the URL of the package. The program
        // therefore makes two requests: first it reads the URL, then it downloads the zip from it.
        server.Add("latest", Encoding.ASCII.GetBytes(server.Address + "Velocity.zip"));
        server.Add("Velocity.zip", Zip("loader.txt", "new"), 5000);
        string folder = NewFolder();
        string velocity = Path.Combine(folder, "Velocity");
        // The seeded Velocity folder has a Scripts file that must survive and an Old subtree,
        // including a nested empty folder, that must be removed.
        Directory.CreateDirectory(Path.Combine(velocity, "Scripts"));
        File.WriteAllText(Path.Combine(velocity, "Scripts", "mine.lua"), "kept");
        Directory.CreateDirectory(Path.Combine(velocity, "Old", "Nested"));
        File.WriteAllText(Path.Combine(velocity, "Old", "stale.txt"), "gone");

        string output = RunUnderMono("BootStrapperConsole.exe", server.Address + "latest", folder);

        Assert.False(Directory.Exists(Path.Combine(velocity, "Old")));
        Assert.Equal("kept", File.ReadAllText(Path.Combine(velocity, "Scripts", "mine.lua")));
        Assert.Equal("new", File.ReadAllText(Path.Combine(velocity, "loader.txt")));
        Assert.Contains("Downloading...\nUnpacking...\nStarting...\nDone!", output);
    }

    [Fact]
    public void Loader_ReportsAPackageThatCannotBeDownloaded()
    {
        using var server = new LoopbackServer();
        // The package name is never registered, so the second request, for the zip, fails while
        // the first one succeeds.
        server.Add("latest", Encoding.ASCII.GetBytes(server.Address + "Velocity.zip"));

        string output = RunUnderMono("BootStrapperConsole.exe", server.Address + "latest", NewFolder());

        Assert.Contains("Download has found an error!", output);
        Assert.DoesNotContain("Unpacking...", output);
    }

    [Fact]
    public void Logger_WritesTheTagArrowAndMessage()
    {
        // Console output is captured in a StringWriter. The finally block puts the previous writer
        // back even if Log throws, so later tests still write to the real console.
        var console = new StringWriter();
        var previous = Console.Out;
        Console.SetOut(console);
        try { Logger.Log("disk low", Logger.LogType.Warning); }
        finally { Console.SetOut(previous); }
        Assert.Equal("[WARNING] -> disk low" + Environment.NewLine, console.ToString());
    }

    [Fact]
    public void InterfaceLoad_RendersThroughTheNativeLibrary()
    {
        // The host resolves .\bin\Interface.dll against its own folder; the build puts the stand-in there.
        NativeLibrary.SetDllImportResolver(typeof(InterfaceLoad).Assembly, (name, assembly, path) =>
            NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, name.Replace('\\', '/'))));
        // The test passes when Render returns without throwing. The resolver turns backslashes in
        // the imported library name into slashes before loading it from the test output folder.
        InterfaceLoad.Render();
    }
}

/*
 * The driver packages of an MSI database: the rows of its MsiDriverPackages table, each with the
 * files of its component (the INF among them) from the File table, and the Media row that holds
 * each file. A media row whose cabinet is embedded ('#' name) extracts the requested files from
 * the cabinet stream to a temporary folder, which is deleted when the process exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using Microsoft.Deployment.WindowsInstaller;

namespace Intel.Deployment.WindowsInstaller
{
    /// <summary>
    /// Only FromDatabase builds this table; each row is one MsiDriverPackages row together with the
    /// files of its component.
    /// </summary>
    public class DriverTable
    {
        private DriverTable()
        {
            Rows = new List<DriverRow>();
        }

        public List<DriverRow> Rows { get; private set; }

        /// <summary>
        /// Reads the Media table first, ordered by LastSequence, so that each file can be matched
        /// to the first medium whose LastSequence is at least the file's sequence. A database
        /// without an MsiDriverPackages table gives an empty table rather than a query error.
        /// </summary>
        public static DriverTable FromDatabase(Database database)
        {
            var table = new DriverTable();
            if (!database.Tables.Contains("MsiDriverPackages"))
            {
                return table;
            }

            var media = new List<MediaRow>();
            foreach (Record record in Query(database, "SELECT `DiskId`, `LastSequence`, `Cabinet` FROM `Media` ORDER BY `LastSequence`"))
            {
                media.Add(new MediaRow(database, record.GetInteger(1), record.GetInteger(2), record.GetString(3)));
            }

            foreach (Record record in Query(database, "SELECT `Component` FROM `MsiDriverPackages`"))
            {
                var row = new DriverRow(record.GetString(1));
                // Every File table row whose component is the package's component joins the row;
                // the component id is passed as the query parameter.
                foreach (Record file in Query(database, "SELECT `File`, `FileName`, `Sequence` FROM `File` WHERE `Component_` = ?", new Record(row.Id)))
                {
                    var name = file.GetString(2);
                    var sequence = file.GetInteger(3);
                    // The long name follows the '|' of a short|long FileName, so
                    // "DRIVER~1.INF|driver.inf" gives "driver.inf"; with no '|', IndexOf returns
                    // -1 and the whole name is kept. With media whose LastSequence is 10 and 25, a
                    // file of sequence 12 goes on the second medium, and a sequence above 25
                    // leaves Media null.
                    var tempFile = new TempFileRow(file.GetString(1), name.Substring(name.IndexOf('|') + 1),
                        media.FirstOrDefault(m => sequence <= m.LastSequence));

                    row.Files.Add(tempFile);
                    row.RelativeFilePaths[tempFile.Id] = tempFile.FileName;
                    // The first .inf file in query order, compared without case, becomes the setup
                    // INF; any later .inf files are only listed among Files.
                    if (row.SetupInf == null && tempFile.FileName.EndsWith(".inf", StringComparison.OrdinalIgnoreCase))
                    {
                        row.SetupInf = tempFile;
                    }
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// The records are copied into a list before the view is disposed, so callers can iterate
        /// them after the view has closed.
        /// </summary>
        private static List<Record> Query(Database database, string sql, Record parameters = null)
        {
            using (var view = database.OpenView(sql))
            {
                view.Execute(parameters);
                return view.ToList();
            }
        }
    }

    public class DriverRow
    {
        public DriverRow(string id)
        {
            Id = id;
            Files = new List<TempFileRow>();
            RelativeFilePaths = new Dictionary<string, string>();
        }

        /// <summary>The driver package's component.</summary>
        public string Id { get; private set; }

        /// <summary>
        /// Null when the component has no .inf file.
        /// </summary>
        public TempFileRow SetupInf { get; set; }

        public List<TempFileRow> Files { get; private set; }

        /// <summary>The path of each file (by file id) within the driver package.</summary>
        public Dictionary<string, string> RelativeFilePaths { get; private set; }
    }

    public class TempFileRow
    {
        public TempFileRow(string id, string fileName, MediaRow media)
        {
            Id = id;
            FileName = fileName;
            Media = media;
        }

        public string Id { get; private set; }

        public string FileName { get; private set; }

        public MediaRow Media { get; private set; }

        /// <summary>Where the file was extracted to; null until then.</summary>
        public string IntermediateFilePath { get; set; }
    }

    /// <summary>
    /// Keeps its database so that ExtractFiles can read the embedded cabinet stream later.
    /// </summary>
    public class MediaRow
    {
        private readonly Database _Database;

        public MediaRow(Database database, int diskId, int lastSequence, string cabinet)
        {
            _Database = database;
            DiskId = diskId;
            LastSequence = lastSequence;
            Cabinet = cabinet;
        }

        public int DiskId { get; private set; }

        public int LastSequence { get; private set; }

        public string Cabinet { get; private set; }

        [Obsolete]
        public bool IsEmbedded
        {
            get { return !String.IsNullOrEmpty(Cabinet) && Cabinet.StartsWith("#"); }
        }

        /// <summary>
        /// Extracts those of the given files that this medium holds from its embedded cabinet.
        /// </summary>
        public void ExtractFiles(IEnumerable<TempFileRow> files, EventHandler<ArchiveProgressEventArgs> progress)
        {
            // Files are matched by reference to this very MediaRow instance, which FromDatabase
            // assigned to them.
            var mine = files.Where(file => file.Media == this).ToList();
            // Each call gets a new temporary folder that is deleted only when the process exits,
            // so the extracted files stay readable for the rest of the run.
            var folder = TempFolder.Create();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => folder.Dispose();

            var cabPath = Path.Combine(folder.FullName, DiskId + ".cab");
            using (var view = _Database.OpenView("SELECT `Data` FROM `_Streams` WHERE `Name` = ?"))
            {
                // The stream name is the Cabinet value without its leading '#'.
                view.Execute(new Record(Cabinet.Substring(1)));
                using (var record = view.Fetch())
                {
                    if (record == null)
                    {
                        throw new FileNotFoundException("The embedded cabinet was not found: " + Cabinet);
                    }
                    record.GetStream(1, cabPath);
                }
            }

            // Cabinet entries are named by their File table keys, so each file is unpacked under
            // its own id. With DiskId 1 and file id X, the file lands at <temp>\1\X.
            var targets = mine.ToDictionary(file => file.Id, file => file.Id);
            new CabInfo(cabPath).UnpackFileSet(targets, Path.Combine(folder.FullName, DiskId.ToString()), progress);
            foreach (var file in mine)
            {
                file.IntermediateFilePath = Path.Combine(folder.FullName, DiskId.ToString(), file.Id);
            }
        }
    }
}

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Deployment.Compression;
using Microsoft.Deployment.Compression.Cab;
using Microsoft.Deployment.WindowsInstaller;
using Intel.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Provides the extractability functionality which enables MU&P.
    /// </summary>
    public static partial class ExtractableBAEngine
    {
        private static string _BundleExe;
        private static string _BAAssemblyLocation;
        private static string _PayloadLocation;

        /// <summary>
        /// Gets the bundle executable file path.
        /// </summary>
        private static string BundleExe
        {
            get
            {
                if (_BundleExe == null)
                {
                    _BundleExe = BA.Current.Bundle.GetStringOrNull("WixBundleSourceProcessPath");
                    if (!File.Exists(_BundleExe))
                    {
                        _BundleExe = BA.Current.Bundle.GetStringOrNull("WixBundleOriginalSource");
                    }
                    if (!File.Exists(_BundleExe))
                    {
                        _BundleExe = Process.GetCurrentProcess().MainModule.FileName;
                    }
                    Log.WriteLine("Retrieved bundle exe file location: " + _BundleExe);
                }
                return _BundleExe;
            }
        }

        /// <summary>
        /// The Engine.
        /// </summary>
        private static Engine Engine;

        /// <summary>
        /// Extracts the tool files into the destination in an ansyc thread.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The folder where the tool files will be extracted.</param>
        public static void ExtractAsync(this Engine engine, string destination)
        {
            var extractThread = new Thread(() =>
            {
                try                     // If anything goes wrong, we don't need to notify anyone. We only do this to move the UI off of the main thread so it does not lock up.
                {
                    engine.Extract(destination);
                }
                catch { }
            });
            extractThread.Start();
        }

        /// <summary>
        /// Extracts the tool files into the destination in an ansyc thread.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The destination where the tool files will be extracted.</param>
        public static void ExtractAsync(this Engine engine, Folder destination)
        {
            var extractThread = new Thread(() =>
            {
                try                     // If anything goes wrong, we don't need to notify anyone. We only do this to move the UI off of the main thread so it does not lock up.
                {
                    engine.Extract(destination);
                }
                catch { }
            });
            extractThread.Start();
        }

        /// <summary>
        /// Extracts the tool files into the destination. 
        /// Prescribes to guidelines for ExtractalbeBootstapperApplication.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The folder where the tool files will be extracted.</param>
        public static void Extract(this Engine engine, string destination)
        {
            Engine = engine;
            int error = DoExtractBegin();
            if (error == 0)
            {
                error = DoExtract(new Folder(destination));
            }
            DoExtractComplete(error);
        }

        /// <summary>
        /// Extracts the tool files into the destination.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination"> The folder where the tool files will be extracted.</param>
        /// <remarks>
        /// Prescribes to guidelines for ExtractalbeBootstapperApplication.
        /// </remarks>
        public static void Extract(this Engine engine, Folder destination)
        {
            Engine = engine;
            int error = DoExtractBegin();
            if (error == 0)
            {
                error = DoExtract(destination);
            }
            DoExtractComplete(error);
        }

        /// <summary>
        /// Indicates that the extraction operation has started.
        /// </summary>
        /// <returns>The status of the operation.</returns>
        /// <remarks>
        /// Error codes are defined in CommandLine.Status class.
        /// </remarks>
        private static int DoExtractBegin()
        {
            try
            {
                Result result = ((IExtractableBootstrapperApplication)BA.Current).OnExtractBegin();
                if (result == Result.Cancel)
                {
                    return 1223;
                }
            }
            catch (Exception exc)
            {
                Log.WriteException(exc);
                return IIFError.Extract;
            }
            return 0;
        }

        /// <summary>
        /// Performs extraction of files defined by MuPMappings between the specified destination directory in the current bundle.
        /// </summary>
        /// <param name="destination">The destination directory in which to extract the files.</param>
        /// <param name="infOnly">Extracts only the INF files and the ras.bin file (if exists) from the bundle.</param>
        /// <returns>The status of the extraction operation.</returns>
        /// <exception cref="OperationCanceledException">Thrown when the extraction operation is cancelled.</exception>
        /// <remarks>
        /// Error codes are defined in CommandLine.Status class.
        /// </remarks>
        private static int DoExtract(Folder destination,
                                     bool infOnly = false,
                                     List<MupMapping> mupMappings = null,
                                     bool appendInfInfoToPath = true)
        {
            try
            {
                // Extract the binary and unbind it.
                using (var unbindFolder = UnbindToTempFolder())
                {
                    // Get all extraction mappings.
                    var allExtractionMappings = ExtractionMapping.GetAll(unbindFolder.FullName, mupMappings, destination);

                    // Evaluate all extraction mapping conditions.
                    var applicableExtractionMappings = 
                        (from mapping in allExtractionMappings 
                        where Engine.EvaluateCondition(mapping.Condition) select mapping).ToList();

                    var uxExtractionMappings = applicableExtractionMappings.Where(mapping => mapping.SourceType == ExtractSource.UXPayload).ToList();
                    var exeExtractionMappings = applicableExtractionMappings.Where(mapping => mapping.SourceType == ExtractSource.ExePackage).ToList();
                    var msiExtractionMappings = applicableExtractionMappings.Where(mapping => mapping.SourceType == ExtractSource.MsiPackage).ToList();

                    if (uxExtractionMappings.Any())
                    {
                        ExtractFromUXPayloads(uxExtractionMappings, mupMappings != null);
                    }

                    if (exeExtractionMappings.Any())
                    {
                        ExtractFromExePackages(exeExtractionMappings, mupMappings != null);
                    }

                    if (msiExtractionMappings.Any())
                    {
                        ExtractFromMsiPackages(msiExtractionMappings, infOnly, mupMappings != null, appendInfInfoToPath);
                    }
                }
            }
            catch (OperationCanceledException exc)
            {
                Log.WriteException(exc);
                return 1223;
            }
            catch (Exception exc)
            {
                Log.WriteException(exc);
                return IIFError.Extract;
            }
            return 0;
        }

        /// <summary>
        /// Indicates that the extraction operation has completed.
        /// </summary>
        private static void DoExtractComplete(int error)
        {
            try
            {
                ((IExtractableBootstrapperApplication)BA.Current).OnExtractComplete(error);
            }
            catch (Exception exc)
            {
                Log.WriteException(exc);
            }
        }

        /// <summary>
        /// Extracts payload files from a given set of MSI packages.
        /// </summary>
        /// <param name="extractionMappings">A list of extraction mappings.</param>
        /// <param name="infOnly">Indicates whether or not only INF files should be extracted.</param>
        /// <param name="mupExtract"> Indicates whether or not the extraction operation is MUP specific. </param>
        private static void ExtractFromMsiPackages(List<ExtractionMapping> extractionMappings, bool infOnly, bool mupExtract, bool appendInfInfoToPath)
        {
            // Iterate over each MSI package.
            var msiFiles = extractionMappings.Select(mapping => mapping.SourceFile).DistinctPaths().ToList();
            foreach (var msiFile in msiFiles)
            {
                // Get all the ExtractionMappings specific to the current MSI package.
                var currentMsiPackageMappings = extractionMappings.Where(mapping => PathComparer.IsEquivalent(msiFile, mapping.SourceFile))
                    .ToList();

                // Extract all the driver files from the current MSI package.
                using (var database = new Database(msiFile))
                {
                    ExtractFromMsiPackage(database, currentMsiPackageMappings, infOnly, mupExtract, appendInfInfoToPath);
                    CopyFilesToDestination(currentMsiPackageMappings);
                }
            }
        }


        /// <summary>
        /// Extracts binary files from the MSI package using the provided ExtractionMappings.
        /// </summary>
        /// <param name="database"> The MSI package.</param>
        /// <param name="extractionMappings"> A list of ExtractionMappings.</param>
        /// <seealso cref="ExtractionMapping"/>
        /// <param name="appendInfInfoToPath"></param>
        private static void ExtractFromMsiPackage(Database database, 
                                                List<ExtractionMapping> extractionMappings, 
                                                bool infOnly, 
                                                bool mupExtract,
                                                bool appendInfInfoToPath)
        {
            // Extract the needed files from the driver table in the current MSI package.
            var driverRows = DriverTable.FromDatabase(database).Rows;

            // Get the files we want to extract.
            var tempFileRows = 
                
                (infOnly ? driverRows.Select(row => row.SetupInf) :
                           driverRows.SelectMany(row => row.Files))
                           .Distinct()
                           .ToList();

            // Exchange MSI streams for files in cabinets.
            var mediaRows = tempFileRows.Select(file => file.Media).Distinct().ToList();

            // Ensure that we only deal with files stored in cabinets.
#pragma warning disable CS0612 // Type or member is obsolete
            if (tempFileRows.Any(file => !file.Media.IsEmbedded))
            {
                // Note that we don't have to do anything special if the file isn't in a cabinet -
                //   the files' current locations are their intermediate file path for non-cabinet only items
                //   these locations were returned above in the case of "infOnly" mode.
                //   However, for anything else we're not supporting any more stream based extractions.
                throw new NotSupportedException("Extraction is only supported for files in embedded cabinets.");
            }
#pragma warning restore CS0612 // Type or member is obsolete

            // Extract the files.
            mediaRows.ForEach(row => row.ExtractFiles(tempFileRows, CabInfo_ExtractProgress));

            if(appendInfInfoToPath)
            {
                // Driver row and temp filerow indexes of the RelativeFilePaths dictionary
                // may be mismatched in relation to their actual file structure.
                // Append the inf file(s) and version numbers as new directories to be
                // backwards compatible with installers that rely on this behavior.
                // Note that not all inf files follow this directory structure so only modify
                // relative file paths of the currently processed driver row.
                ExtractFromMsiPackage_AppendInfInfoToPath(driverRows);
            }

            if (mupExtract)
            {
                ExtractFromMsiPackage_MupExtract(extractionMappings, driverRows, tempFileRows);
            }
            else
            {
                // Iterate through the extraction mappings and figure out what files we need.
                foreach (var mapping in extractionMappings)
                {
                    // Iterate through the driver rows first so that we can limit the ones we're
                    // interested in using a regular expression which only applies to driver rows.
                    foreach (var driverRow in driverRows)
                    {
                        // If no resource ID is specified or if a regular expression is specified
                        // and the driver row ID matches then we want the driver row.
                        if (String.IsNullOrWhiteSpace(mapping.ResourceId) ||
                            Regex.IsMatch(driverRow.Id, mapping.ResourceId))
                        {
                            // Look for the requested file(s) in the driver row and put them in the destination folder.
                            foreach (var tempFileRow in tempFileRows.Where(row => driverRow.Files.Contains(row)))
                            {
                                // Figure out the final file location based on the intermediate file location.
                                mapping.ExtractedFileMappings.Add(new ExtractedFileMapping()
                                {
                                    Source      = tempFileRow.IntermediateFilePath,
                                    Destination = Path.Combine(mapping.Destination, driverRow.RelativeFilePaths[tempFileRow.Id])
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends the INF file's base name and version number to the relative file path.
        /// </summary>
        /// <param name="driverRows"></param>
        private static void ExtractFromMsiPackage_AppendInfInfoToPath(List<DriverRow> driverRows)
        {
            // Iterate through the driver rows.
            foreach (var driverRow in driverRows)
            {
                string version;

                // Append INF information to the relative file path
                using (var infFile = new Intel.Tools.DeviceManager.InfFile(driverRow.SetupInf.IntermediateFilePath))
                {
                    version = infFile.Version.Version.ToString();
                }

                foreach (var file in driverRow.Files)
                {
                    driverRow.RelativeFilePaths[file.Id] = Path.Combine(driverRow.SetupInf.FileName, version, driverRow.RelativeFilePaths[file.Id]);
                }
            }
        }

        /// <summary>
        /// Extracts binary files from the MSI package using the provided ExtractionMappings that are specific to MUP. 
        /// </summary>
        /// <param name="extractionMappings"> A list of ExtractionMappings.</param>
        /// <param name="driverRows"> A list of driver rows.</param>
        /// <seealso cref="ExtractionMapping"/>
        private static void ExtractFromMsiPackage_MupExtract(List<ExtractionMapping> extractionMappings, 
                                                             List<DriverRow> driverRows, 
                                                             List<TempFileRow> tempFileRows)
        {
            foreach (var extractionMapping in extractionMappings)
            {
                foreach (var mupMapping in extractionMapping.MupMappings)
                {
                    foreach (var driverRow in driverRows)
                    {
                        // If no resource ID is specified or if a regular expression is specified
                        // and the driver row ID matches then we want the driver row.
                        if (String.IsNullOrWhiteSpace(extractionMapping.ResourceId) ||
                            Regex.IsMatch(driverRow.Id, extractionMapping.ResourceId))
                        {
                            // Open the temp-extracted inf file to check if it is compatible with this driver row.
                            using (var infFile = new Intel.Tools.DeviceManager.InfFile(driverRow.SetupInf.IntermediateFilePath))
                            {
                                // Skip incompatible drivers based on the MUP settings.
                                if (!infFile.IsInstallableOnOS(mupMapping.OSNT,
                                        mupMapping.OSArchitecture,
                                        mupMapping.OSVersion, 
                                        mupMapping.OSProductType))
                                {
                                    continue;
                                }
                            }

                            // Look for the requested file(s) in the driver row and put them in the destination folder.
                            foreach (var tempFileRow in tempFileRows.Where(row => driverRow.Files.Contains(row)))
                            {
                                // Figure out the final file location based on the intermediate file location.
                                extractionMapping.ExtractedFileMappings.Add(new ExtractedFileMapping()
                                {
                                    Source      = tempFileRow.IntermediateFilePath,
                                    Destination = Path.Combine(mupMapping.Destination, driverRow.RelativeFilePaths[tempFileRow.Id])
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Iterates over the ExtractionMappings performing the file copies.
        /// </summary>
        /// <param name="extractionMappings">The list of ExtractionMappings to iterate over.</param>
        private static void CopyFilesToDestination(List<ExtractionMapping> extractionMappings)
        {
            foreach (var mapping in extractionMappings)
            {
                foreach (var extractedFileMapping in mapping.ExtractedFileMappings)
                {
                    extractedFileMapping.Copy();
                }
            }
        }

        #region MUP
        /// <summary>
        /// Extracts MuP packages in an ansyc thread.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The path to the MuP folder.</param>
        public static void ExtractMupAsync(this Engine engine, string destination)
        {
            var extractThread = new Thread(() =>
            {
                try                     // If anything goes wrong, we don't need to notify anyone. We only do this to move the UI off of the main thread so it does not lock up.
                {
                    engine.ExtractMup(destination);
                }
                catch { }
            });
            extractThread.Start();
        }

        /// <summary>
        /// Extracts MuP packages in an ansyc thread.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The folder to extract the files to.</param>
        public static void ExtractMupAsync(this Engine engine, Folder destination)
        {
            var extractThread = new Thread(() =>
            {
                try                     // If anything goes wrong, we don't need to notify anyone. We only do this to move the UI off of the main thread so it does not lock up.
                {
                    engine.ExtractMup(destination);
                }
                catch { }
            });
            extractThread.Start();
        }

        /// <summary>
        /// Extracts Mup packages. 
        /// Calls ExtractalbeBootstapperApplication. 
        /// Do not use this method if you need fine grain control over the progress/completion events. 
        /// Instead call this in a thread or use the async method, and call Extract directly.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The folder to extract the files to.</param>
        public static void ExtractMup(this Engine engine, string destination)
        {
            Engine = engine;
            int error = DoExtractBegin();
            if (error == 0)
            {
                error = DoExtractMup(new Folder(destination));
            }
            DoExtractComplete(error);
        }

        /// <summary>
        /// Extracts Mup packages.
        /// Calls IExtractalbeBootstapperApplication. 
        /// Do not use this method if you need fine grain control over the progress/completion events.
        /// Instead call this in a thread or use the async method, and call Extract directly.
        ///</summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The folder to extract the files to.</param>
        public static void ExtractMup(this Engine engine, Folder destination)
        {
            Engine = engine;
            int error = DoExtractBegin();
            if (error == 0)
            {
                error = DoExtractMup(destination);
            }
            DoExtractComplete(error);
        }

        /// <summary>
        /// Performs extraction of INF files between the specified destination directory in the current bundle.
        /// </summary>
        /// <param name="destination">The destination directory in which to extract the INF files.</param>
        /// <returns>The status of the inf extraction operation.</returns>
        /// <remarks>
        /// Error codes are defined in CommandLine.Status class.
        /// </remarks>
        private static int DoExtractMup(Folder destination)
        {
            // Extract the MupMappings.
            var mupMappings = default(List<MupMapping>);
            try
            {
                mupMappings = MupMapping.GetAll(destination);
            }
            catch(Exception exc)
            {
                Log.WriteException(exc);
                return IIFError.Extract;
            }

            // Perform Mup extraction.
            return DoExtract(destination, mupMappings: mupMappings);
        }

        /// <summary>
        /// Extracts INF files from a previously executed UpdateDriver.exe running Install.xml in an ansyc thread.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The path to the inf files.</param>
        public static void ExtractInfAsync(this Engine engine, string destination)
        {
            var extractThread = new Thread(() =>
            {
                try                     // If anything goes wrong, we don't need to notify anyone. We only do this to move the UI off of the main thread so it does not lock up.
                {
                    engine.ExtractInf(destination);
                }
                catch { }
            });
            extractThread.Start();
        }

        /// <summary>
        /// Extracts INF files from a previously executed UpdateDriver.exe running Install.xml in an ansyc thread.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The folder to extract the files to.</param>
        public static void ExtractInfAsync(this Engine engine, Folder destination)
        {
            var extractThread = new Thread(() =>
            {
                try                     // If anything goes wrong, we don't need to notify anyone. We only do this to move the UI off of the main thread so it does not lock up.
                {
                    engine.ExtractInf(destination);
                }
                catch { }
            });
            extractThread.Start();
        }

        /// <summary>
        /// Extracts INF files. Calls IExtractalbeBootstapperApplication. 
        /// Do not use this method if you need fine grain control over the progress/completion events. Instead call this in a thread or use the async method, and call Extract directly.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The folder to extract the files to.</param>
        public static void ExtractInf(this Engine engine, string destination)
        {
            Engine = engine;
            int error = DoExtractBegin();
            if (error == 0)
            {
                error = DoExtractInf(new Folder(destination));
            }
            DoExtractComplete(error);
        }

        /// <summary>
        /// Extracts INF files. Calls IExtractalbeBootstapperApplication. 
        /// Do not use this method if you need fine grain control over the progress/completion events. 
        /// Instead call this in a thread or use the async method, and call Extract directly.
        /// </summary>
        /// <param name="engine">The Bootstrapper engine.</param>
        /// <param name="destination">The folder to extract the files to.</param>
        public static void ExtractInf(this Engine engine, Folder destination)
        {
            Engine = engine;
            int error = DoExtractBegin();
            if (error == 0)
            {
                error = DoExtractInf(destination);
            }
            DoExtractComplete(error);
        }

        /// <summary>
        /// Performs extraction of INF files between the specified destination directory in the current bundle.
        /// </summary>
        /// <param name="destination">The destination directory in which to extract the INF files.</param>
        /// <returns>The status of the inf extraction operation.</returns>
        /// <remarks>
        /// Error codes are defined in CommandLine.Status class.
        /// </remarks>
        private static int DoExtractInf(Folder destination)
        {
            return DoExtract(destination, infOnly: true, appendInfInfoToPath: false);
        }
        #endregion

        #region Privates
        /// <summary>
        /// Unbinds the update package in the bundle.exe file to a temoporary folder.
        /// </summary>
        /// <returns> A temporary folder used by MU&P.</returns>
        private static TempFolder UnbindToTempFolder()
        {
            // Unbind the bundle.exe update package to a temporary folder.
            var bundleFolder = TempFolder.Create();
            Log.WriteLine("Unbinding to temporary folder: " + bundleFolder.FullName);
            var unbinder = new Microsoft.Tools.WindowsInstallerXml.Unbinder();
            try
            {
                unbinder.Unbind(BundleExe, Microsoft.Tools.WindowsInstallerXml.OutputType.Bundle, bundleFolder.FullName);
            }
            catch
            {
                bundleFolder.Dispose();
                throw;
            }
            finally
            {
                unbinder.DeleteTempFiles();
            }
            Log.WriteLine("Unbinding complete.");
            return bundleFolder;
        }

        /// <summary>
        /// Raised when the Progress event is raised in Extracting.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e"></param>
        private static void CabInfo_ExtractProgress(object sender, ArchiveProgressEventArgs e)
        {
            var result = ((IExtractableBootstrapperApplication)BA.Current).OnExtractProgress((int)(100.0 * ((double)e.FileBytesProcessed / e.TotalFileBytes)));

            // Make some effort to make the cache operation cancelable.
            // It won't be perfect but if their code is polling for progress it can be a poor man's cancel.
            if (result == Result.Cancel)
            {
                throw new OperationCanceledException("The extraction operation has been cancelled.");
            }
        }
        #endregion
    }
}

/*
 * Extraction of whole payloads: a UX payload or the payload of a non-protocolled ExePackage is
 * copied as it is into the mapping's destination, or into each of its MUP destinations.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Intel.Deployment.Bootstrapper
{
    public static partial class ExtractableBAEngine
    {
        private static void ExtractFromUXPayloads(List<ExtractionMapping> extractionMappings, bool mupExtract)
        {
            ExtractFromPayloads(extractionMappings, mupExtract);
        }

        private static void ExtractFromExePackages(List<ExtractionMapping> extractionMappings, bool mupExtract)
        {
            ExtractFromPayloads(extractionMappings, mupExtract);
        }

        private static void ExtractFromPayloads(List<ExtractionMapping> extractionMappings, bool mupExtract)
        {
            foreach (var mapping in extractionMappings)
            {
                var destinations = mupExtract
                    ? mapping.MupMappings.Select(mup => mup.Destination)
                    : new[] { mapping.Destination };

                foreach (var destination in destinations)
                {
                    mapping.ExtractedFileMappings.Add(new ExtractedFileMapping()
                    {
                        Source      = mapping.SourceFile,
                        Destination = Path.Combine(destination, Path.GetFileName(mapping.SourceFile))
                    });
                }
            }

            CopyFilesToDestination(extractionMappings);
        }
    }
}

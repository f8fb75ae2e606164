/*
 * Builds the extraction jobs for a bundle, one for each semicolon-separated entry of the indexed
 * IIF_ExtractionMapping string list. GetAll parses each entry and fills in a default condition. It
 * then has PopulateExtractionSourceInfo find the embedded source file in the Burn manifest. After
 * that it rebases the destination under an optional target folder and attaches the MUP mappings
 * whose OS folder fits the entry's regex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

namespace Intel.Deployment.Bootstrapper
{
    internal class ExtractionMapping
    {
        public ExtractionMapping(string id)
        {
            Id = id;
            ResourceId = string.Empty;
            MupOSFolderRegex = string.Empty;
            MupMappings = new List<MupMapping>();
            Destination = string.Empty;
            Condition = string.Empty;
            SourceType = ExtractSource.Unsupported;
            SourceFile = null;
            ExtractedFileMappings = new List<ExtractedFileMapping>();
        }

        public string Id { get; set; }
        public string ResourceId { get; set; }
        public string MupOSFolderRegex { get; set; }
        public List<MupMapping> MupMappings { get; set; }
        public string Destination { get; set; }
        public string Condition { get; set; }
        public ExtractSource SourceType { get; set; }
        public string SourceFile { get; set; }
        public List<ExtractedFileMapping> ExtractedFileMappings { get; set; }

        /// <summary>
        /// The entry format is Id;ResourceId;Destination;MupOSFolderRegex;Condition, and each field
        /// after Id is optional and trimmed. A blank Id, or an Id the manifest cannot resolve,
        /// throws and aborts the whole list.
        /// </summary>
        public static List<ExtractionMapping> GetAll(string bundleContentsDir, List<MupMapping> mupMappings, Folder destination = null)
        {
            List<ExtractionMapping> mappings = new List<ExtractionMapping>();
            
            foreach (var mappingInfo in BA.Current.Bundle.GetStringIndexedList("IIF_ExtractionMapping"))
            {
                string[] mappingComps = mappingInfo.Split(';');

                if (mappingComps.Length == 0 || String.IsNullOrWhiteSpace(mappingComps[0]))
                {
                    throw new Exception("Incorrectly formed extraction mapping, Id not specified: " + mappingInfo);
                }

                ExtractionMapping mapping = new ExtractionMapping(mappingComps[0].Trim());

                if (mappingComps.Length > 1)
                {
                    mapping.ResourceId = mappingComps[1].Trim();
                }

                if (mappingComps.Length > 2)
                {
                    mapping.Destination = mappingComps[2].Trim();
                }

                if (mappingComps.Length > 3)
                {
                    mapping.MupOSFolderRegex = mappingComps[3].Trim();
                }

                if (mappingComps.Length > 4)
                {
                    mapping.Condition = mappingComps[4].Trim();
                }

                // A missing or blank condition is replaced by the literal "1", so Condition is
                // never empty after parsing.
                if (String.IsNullOrWhiteSpace(mapping.Condition))
                {
                    mapping.Condition = "1";
                }

                PopulateExtractionSourceInfo(mapping, bundleContentsDir);

                // With a target folder, a blank destination becomes that folder and a relative one
                // is appended. For example, C:\Out plus drivers gives C:\Out\drivers, and
                // Path.Combine returns a rooted destination unchanged. Without a target folder the
                // parsed value stays as written.
                if (destination != null)
                {
                    if (String.IsNullOrWhiteSpace(mapping.Destination))
                    {
                        mapping.Destination = destination.FullName;
                    }
                    else
                    {
                        mapping.Destination = Path.Combine(destination.FullName, mapping.Destination);
                    }
                }

                // With no regex, the job takes every MUP mapping. Otherwise each OSFolder is
                // tested case-insensitively, and IsMatch finds the pattern anywhere, so x64
                // matches Win7-x64 unless the pattern is anchored. A null list leaves MupMappings
                // empty.
                if (mupMappings != null)
                {
                    if (String.IsNullOrWhiteSpace(mapping.MupOSFolderRegex))
                    {
                        mapping.MupMappings.AddRange(mupMappings);
                    }
                    else
                    {
                        foreach (var mup in mupMappings)
                        {
                            if (Regex.IsMatch(mup.OSFolder, mapping.MupOSFolderRegex, RegexOptions.IgnoreCase))
                            {
                                mapping.MupMappings.Add(mup);
                            }
                        }
                    }
                }

                mappings.Add(mapping);
            }

            return mappings;
        }

        /// <summary>
        /// Re-parses UX\manifest.xml on every call and looks the mapping Id up both among chain
        /// packages and among UX payloads.
        /// </summary>
        private static void PopulateExtractionSourceInfo(ExtractionMapping mapping, string bundleContentsDir)
        {
            mapping.SourceFile = null;
            mapping.SourceType = ExtractSource.Unsupported;

            var containerDir = Path.Combine(bundleContentsDir, "AttachedContainer");
            var uxDir = Path.Combine(bundleContentsDir, "UX");
            var manifestPath = Path.Combine(uxDir, "manifest.xml");
            var nav = new XPathDocument(manifestPath).CreateNavigator();

            XPathNavigator packageNav, payloadNav;
            XmlNamespaceManager xnm = new XmlNamespaceManager(nav.NameTable);
            xnm.AddNamespace("wix", "http://schemas.microsoft.com/wix/2008/Burn");

            packageNav = nav.SelectSingleNode(String.Format("/wix:BurnManifest/wix:Chain/wix:*[@Id='{0}']", mapping.Id), xnm);
            payloadNav = nav.SelectSingleNode(String.Format("/wix:BurnManifest/wix:UX/wix:Payload[@Id='{0}']", mapping.Id), xnm);

            // A chain package takes precedence over a UX payload with the same Id. An EXE package
            // qualifies only when it has no Protocol attribute or its protocol is none, and other
            // package kinds leave the type Unsupported.
            if (packageNav != null)
            {
                switch (packageNav.LocalName)
                {
                    case "ExePackage":
                        var protocolNode = packageNav.SelectSingleNode("@Protocol");
                        if (protocolNode == null || protocolNode.Value == "none")
                        {
                            mapping.SourceType = ExtractSource.ExePackage;
                        }
                        break;
                    case "MsiPackage":
                        mapping.SourceType = ExtractSource.MsiPackage;
                        break;
                }
            }

            if (payloadNav != null && mapping.SourceType == ExtractSource.Unsupported)
            {
                mapping.SourceType = ExtractSource.UXPayload;
            }

            if (mapping.SourceType == ExtractSource.Unsupported)
            {
                throw new Exception("The extraction mapping must identify an MsiPackage or a non-protocolled ExePackage.");
            }

            // A missing node or attribute surfaces as a NullReferenceException from .Value and is
            // reported as one generic error. The embedded-packaging exception below is not caught
            // and passes through unchanged.
            try
            {
                // A package names its file through a PayloadRef child, which is then looked up
                // among the top-level payloads. A UX payload is already the right node.
                var payloadId = mapping.SourceType == ExtractSource.UXPayload
                    ? null
                    : packageNav.SelectSingleNode("wix:PayloadRef/@Id", xnm).Value;
                if (payloadId != null)
                {
                    payloadNav = nav.SelectSingleNode(String.Format("/wix:BurnManifest/wix:Payload[@Id='{0}']", payloadId), xnm);
                }

                // Every source must be embedded, and package payloads must also sit in
                // WixAttachedContainer. UX payloads skip the container check.
                if (payloadNav.SelectSingleNode("@Packaging", xnm).Value != "embedded" ||
                    (payloadId != null && payloadNav.SelectSingleNode("@Container", xnm).Value != "WixAttachedContainer"))
                {
                    throw new Exception("Only embedded packages are supported for extract functionality.");
                }

                // FilePath is relative, so it is joined to AttachedContainer for packages and to
                // UX for UX payloads. For example, a package payload at drv\setup.msi resolves to
                // the bundle contents folder's AttachedContainer\drv\setup.msi.
                mapping.SourceFile = payloadNav.SelectSingleNode("@FilePath", xnm).Value;
                if (payloadId != null)
                {
                    mapping.SourceFile = Path.Combine(containerDir, mapping.SourceFile);
                }
                else
                {
                    mapping.SourceFile = Path.Combine(uxDir, mapping.SourceFile);
                }
            }
            catch (NullReferenceException)
            {
                throw new Exception("An error occurred while retrieving the package payload information.");
            }
        }
    }
}

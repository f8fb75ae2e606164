/*
 * Describes one MUP target: OS class, architecture, version and product type, plus the folder its
 * content goes to. GetAll parses each entry of the indexed IIF_MupMapping string list through
 * FromMupMappingVariable and places each destination under the given folder's production
 * subfolder. ExtractionMapping later filters these mappings by OSFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Intel.Tools.DeviceManager;

namespace Intel.Deployment.Bootstrapper
{
    internal class MupMapping
    {
        #region Properties
        public bool OSNT
        {
            get;
            set;
        }
        public string OSArchitecture
        {
            get;
            set;
        }
        public Version OSVersion
        {
            get;
            set;
        }
        public OSProductType OSProductType
        {
            get;
            set;
        }
        public string OSFolder
        {
            get;
            set;
        }
        public string Destination
        {
            get;
            set;
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Relies on FromMupMappingVariable having set Destination to OSFolder, then turns it into
        /// destination\production\OSFolder. A malformed entry throws and ends the whole call.
        /// </summary>
        public static List<MupMapping> GetAll(Folder destination)
        {
            List<MupMapping> mupMappings = new List<MupMapping>();

            foreach (var mupMappingVariable in BA.Current.Bundle.GetStringIndexedList("IIF_MupMapping"))
            {
                MupMapping mupMapping = MupMapping.FromMupMappingVariable(mupMappingVariable);
                mupMapping.Destination = Path.Combine(destination.FullName, "production", mupMapping.Destination);

                mupMappings.Add(mupMapping);
            }

            return mupMappings;
        }

        /// <summary>
        /// Expects exactly six semicolon-separated, trimmed fields: OS class, architecture,
        /// version, product type and two folder parts. For NT;x64;6.1;1;Win7;x64, OSNT is true,
        /// OSVersion is 6.1, product type is value 1, and OSFolder and Destination are Win7-x64.
        /// Any failure, including a blank architecture or version or an unparsable version, is
        /// rethrown with the raw entry in the message and the cause as the inner exception.
        /// </summary>
        public static MupMapping FromMupMappingVariable(string variableValue)
        {
            MupMapping mapping;
            try
            {
                mapping = new MupMapping();
                string[] comps = variableValue.Split(';').Select(str => str.Trim()).ToArray();
                if (comps.Length != 6)
                {
                    throw new Exception("Too few arguments.");
                }
                string osClass = comps[0];
                string osArch = comps[1];
                string osVersion = comps[2];
                string osProductType = comps[3];

                if (String.IsNullOrEmpty(osArch) || String.IsNullOrEmpty(osVersion))
                {
                    throw new Exception("The OS information is missing.");
                }

                // Any class other than NT, compared case-insensitively, yields false.
                mapping.OSNT = String.Equals(osClass, "NT", StringComparison.OrdinalIgnoreCase);
                mapping.OSArchitecture = osArch;
                mapping.OSVersion = new Version(osVersion);
                mapping.OSProductType = GetProductType(osProductType);
                mapping.OSFolder = String.Format("{0}-{1}", comps[4] ?? String.Empty, comps[5] ?? String.Empty);

                mapping.Destination = mapping.OSFolder;
                // The joined folder always contains the dash, so this requires the two folder
                // parts to total at least two characters. For example, a-b passes, while a- or a
                // lone dash fails.
                if (mapping.Destination.Length < 3)
                {
                    throw new Exception("The destination folder arguments are missing.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Incorrectly formed MUP mapping: '{0}'", variableValue), ex);
            }

            return mapping;
        }

        /// <summary>
        /// A blank value gives the enum's zero value. A number is cast with no check that it names
        /// a defined member. Otherwise a case-insensitive name is tried, and an unknown name falls
        /// back to zero without an error.
        /// </summary>
        private static OSProductType GetProductType(string value)
        {
            var result = (OSProductType)0;

            if (!String.IsNullOrWhiteSpace(value))
            {
                int intResult;
                if (Int32.TryParse(value, out intResult))
                {
                    result = (OSProductType)intResult;
                }
                else
                {
                    try
                    {
                        result = (OSProductType)Enum.Parse(typeof(OSProductType), value, true);
                    }
                    catch
                    {
                    }
                }
            }

            return result;
        }

        #endregion
    }
}

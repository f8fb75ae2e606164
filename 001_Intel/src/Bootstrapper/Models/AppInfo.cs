/*
 * Gathers bundle metadata, languages, optional features, the default install path and size totals
 * from engine variables into static state. Initialize reads everything once and must run after
 * App.Engine is set. After that, feature checks, the language index and the path can be changed.
 * AddParameter collects values that App.ApplyParameters later pushes to the engine. The size
 * getters recompute totals from the current feature selections and App.State on each call.
 */
using System.IO;
using System.Collections.Generic;

namespace Bootstrapper.Models
{
    internal static class AppInfo
    {
        public static string Id { get; set; } = string.Empty;
        public static string Name { get; private set; } = string.Empty;
        public static string Brand { get; private set; } = string.Empty;
        public static string Version { get; private set; } = string.Empty;
        public static string RelatedVersion { get; set; } = string.Empty;
        
        public static List<string> LanguageList { get; private set; } = [];
        public static List<string> LanguageDisplayList { get; private set; } = [];
        public static int LanguageIndex { get; set; }
        
        public static List<AppFeature> Features { get; set; } = [];

        public static string InstallPath { get; set; } = string.Empty;
        
        public static Dictionary<string, string> InstallParameters { get; set; } = [];

        public static long Size { get; set; } = 0;
        public static long PrerequisitesSize { get; set; } = 0;
        
        /// <summary>
        /// Resets every field, so calling it again discards changes such as checked features, added
        /// parameters and accumulated prerequisite sizes.
        /// </summary>
        public static void Initialize()
        {
            Id = App.Engine!.GetVariableString("AppId");
            Name = App.Engine.GetVariableString("WixBundleName");
            Brand = App.Engine.GetVariableString("Brand");
            Version = App.Engine.GetVariableVersion("WixBundleVersion");
            RelatedVersion = string.Empty;
            
            LanguageList = Languages.GetList();
            LanguageDisplayList = Languages.GetDisplayList();
            LanguageIndex = Languages.GetDefaultIndex();

            Features = GetFeatures();

            InstallPath = GetDefaultInstallPath();
            InstallParameters = [];
            
            Size = App.Engine!.GetVariableNumeric("Size");
            PrerequisitesSize = 0;
        }
        
        public static void UpdateForLocalization()
        {
            LanguageDisplayList = Languages.GetDisplayList();
        }

        /// <summary>
        /// Parses FeatureList as comma-separated id:name pairs and reads each feature's size from
        /// the variable named by the id followed by _Size. For example, "Docs:Documentation,
        /// Samples" yields only Docs, because "Samples" splits into one part. An entry with two
        /// colons splits into three parts and is skipped as well. Features start unchecked and not
        /// installed.
        /// </summary>
        private static List<AppFeature> GetFeatures()
        {
            List<AppFeature> ret = [];

            var raw = App.Engine!.GetVariableString("FeatureList");
            if (!string.IsNullOrEmpty(raw))
            {
				var items = raw.Split(',', StringSplitOptions.RemoveEmptyEntries);
				foreach (var item in items)
				{
					var pair = item.Split(':', StringSplitOptions.RemoveEmptyEntries);
					if (pair.Length == 2)
					{
						var id = pair[0].Trim();
						var name = pair[1].Trim();
						var size = App.Engine.GetVariableNumeric($"{id}_Size");
						ret.Add(new AppFeature { Id = id, Name = name, IsChecked = false, IsInstalled = false, Size = size });
						App.Log(LogLevel.Standard, $"Feature found: Id='{id}', Name='{name}', Size='{size}'");
					}
				}
			}

            return ret;
        }
        /// <summary>
        /// When FeatureDefault is empty, existing check states are left alone. Otherwise each
        /// feature is checked exactly when its id matches one of the comma-separated ids, ignoring
        /// case and surrounding spaces, and every other feature is unchecked.
        /// </summary>
        public static void ApplyDefaultFeatures()
        {
            var raw = App.Engine!.GetVariableString("FeatureDefault");
            if (!string.IsNullOrEmpty(raw))
            {
                var defaults = raw.Split(',', StringSplitOptions.RemoveEmptyEntries);
                foreach (var feature in Features)
                {
                    feature.IsChecked = false;
                    foreach (var id in defaults)
                    {
                        if (string.Equals(feature.Id, id.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            feature.IsChecked = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// InstallPathBase must name an Environment.SpecialFolder member, such as ProgramFiles, to
        /// contribute a base folder; any other value gives an empty base. InstallPathDefaultTarget
        /// is appended with Path.Combine, so an empty base yields the target alone. With no target,
        /// the result is the base alone or empty.
        /// </summary>
        private static string GetDefaultInstallPath()
        {
            var basePath = App.Engine!.GetVariableString("InstallPathBase");
            if (!string.IsNullOrEmpty(basePath))
            {
                if (Enum.TryParse(basePath, out Environment.SpecialFolder special))
                {
                    basePath = Environment.GetFolderPath(special);
                }
                else
                {
                    basePath = string.Empty;
                }
            }
            else
            {
                basePath = string.Empty;
            }

            var defaultPath = App.Engine.GetVariableString("InstallPathDefaultTarget");
            if (!string.IsNullOrEmpty(defaultPath))
            {
                basePath = Path.Combine(basePath, defaultPath);
            }

            return basePath;
        }

        /// <summary>
        /// Inserts or replaces by name, so the last value given for a name wins; a null or empty
        /// name is ignored.
        /// </summary>
        public static void AddParameter(string name, string value)
        {
            if (!string.IsNullOrEmpty(name))
            {
                if (!InstallParameters.TryAdd(name, value))
                {
                    InstallParameters[name] = value;
                }
            }
        }

        /// <summary>
        /// Adds the package's _Size variable to a running total that only Initialize resets.
        /// </summary>
        public static void AddPrerequisitesSize(string packageId)
        {
            var size = App.Engine!.GetVariableNumeric($"{packageId}_Size");
            PrerequisitesSize += size;
        }

        /// <summary>
        /// Counts the base Size only when the app is not already installed, plus each checked
        /// feature that is not yet installed. Example: Size 100, state Absent, a checked
        /// uninstalled feature of 50 and a checked installed feature of 30 give 150. Once the app
        /// is installed, the same selection gives 50.
        /// </summary>
        private static long GetAppSize()
        {
            long size = 0;

            if (App.State != AppState.Installed)
            {
                size += Size;
            }

            foreach (var feature in Features)
            {
                if (feature.IsChecked && !feature.IsInstalled)
                {
                    size += feature.Size;
                }
            }

            return size;
        }
        
        public static string GetAppSizeString()
        {
            return Conversion.LongSizeToString(GetAppSize());
        }
        
        public static string GetTotalSizeString()
        {
            return Conversion.LongSizeToString(GetAppSize() + PrerequisitesSize);
        }
    }

    internal class AppFeature
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool IsChecked { get; set; }
        public bool IsInstalled { get; set; }
        public long Size { get; set; }
    }
}

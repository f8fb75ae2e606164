using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Static Helper class for ResourceString control.
    /// </summary>
    public static class ResourceStrings
    {
        private static List<ResourceManager> _ResourceManagers;
        private static string _ManifestFolder;

        private static BundleInfo Bundle
        {
            get { return BA.Current.Bundle; }
        }

        private static List<ResourceManager> ResourceManagers
        {
            get { return _ResourceManagers ?? (_ResourceManagers = new List<ResourceManager>()); }
        }

        private static string ManifestFolder
        {
            get
            {
                if(_ManifestFolder == null)
                {
                    // although a little hacky, this is the most reliable way to get the manifest folder
                    // files are generally extracted in CPT so Directory.GetCurrentDirectory can't be used by itself
                    _ManifestFolder = Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;
                }

                return _ManifestFolder;
            }
        }

        /// <summary>
        /// Adds a resource manager to use to load resource strings.
        /// </summary>
        /// <param name="resourceManager">The resource manager.</param>
        /// <param name="givePriority">
        /// If true, the resource manager will take priority over other resource managers when looking for a
        /// specified resource, otherwise, the resource managers will be used chronologically based on when they were added.
        /// </param>
        public static void AddResourceManager(ResourceManager resourceManager, bool givePriority = true)
        {
            if(givePriority)
            {
                ResourceManagers.Insert(0, resourceManager);
            }
            else
            {
                ResourceManagers.Add(resourceManager);
            }
        }

        /// <summary>
        /// Gets a string using the specified identifier. When the <paramref name="identifier"/> is not found, null is returned.
        /// </summary>
        /// <param name="identifier">The identifier of the string to retrieve.</param>
        public static string GetString(string identifier)
        {
            try
            {
                string resourceString;

                if((resourceString = GetStringFromResourceManagers(identifier)) != null)
                {
                    return resourceString;
                }

                if((resourceString = GetStringFromPayloadFile(identifier)) != null)
                {
                    return resourceString;
                }

                // since we failed to get a resource by the raw identifier, let us assume it to be an loc identifier.
                const string LOC_KEY_PREFIX = "ResourceString_";
                if(!identifier.StartsWith(LOC_KEY_PREFIX))
                {
                    // map ResourceId to a valid LOC identifier
                    identifier = "ResourceString_" + identifier;
                }

                string locID;
                if((locID = Bundle.GetStringOrNull(identifier)) != null)
                {
                    // locID will contain the resource manager id of the string we're looking for.
                    if((resourceString = GetStringFromResourceManagers(locID)) != null)
                    {
                        return resourceString;
                    }

                    // since we failed to get a resource using the resource manager ids we've added, just pass the resource manager id
                    return locID;
                }

            }
            catch(Exception ex)
            {
                Log.WriteException(ex);
            }

            return null;
        }

        private static string GetStringFromResourceManagers(string resourceId, Stack<string> resourceIdStack = null)
        {
            string resourceString;

            // we need to invoke this non-recursive method once so we can traverse the string for further identifiers to replace.
            resourceString = GetStringFromResourceManagers_Unformatted(resourceId);

            if(resourceString != null && Regex.IsMatch(resourceString, @"{#([0-9A-Za-z_\-.]+)}"))
            {
                resourceIdStack = resourceIdStack ?? new Stack<string>();

                if(resourceIdStack.Contains(resourceId))
                {
                    throw new StackOverflowException("Infinite loop encountered when retrieving resource strings. Ids: "
                        + string.Join(";", resourceIdStack.ToArray()));
                }

                // prevent infinite recursion
                resourceIdStack.Push(resourceId);

                // perform a recursive call if we found further identifiers to resolve
                resourceString = Regex.Replace(resourceString, @"{#([0-9A-Za-z_\-.]+)}", match =>
                {
                    // group(0) is the entire match including the {##} characters. group(1) contains the inner capture which is the actual id we're looking for.
                    if(match.Groups.Count == 2)
                    {
                        return GetStringFromResourceManagers(match.Groups[1].Value, resourceIdStack);
                    }

                    return null;
                });

                // pop any remaining identifiers (we're done processing)
                resourceIdStack.Pop();
            }

            return resourceString;
        }

        private static string GetStringFromResourceManagers_Unformatted(string resourceId)
        {
            string resourceString;
            try
            {
                // try to find a string in our resource managers
                foreach(ResourceManager manager in ResourceManagers)
                {
                    if((resourceString = manager.GetString(resourceId)) != null)
                    {
                        return resourceString;
                    }
                }

                // none of the resource managers contained the requested resource, so check the outer manager
                return Resource.ResourceManager.GetString(resourceId);
            }
            catch(Exception ex)
            {
                Log.WriteException(ex);
            }

            return null;
        }

        /// <summary>
        /// Attempts to load the specified file as a string.
        /// </summary>
        /// <param name="filename">The filename of the string to get (file name and extension only).</param>
        private static string GetStringFromPayloadFile(string filename)
        {
            // invariant culture
            string combinedPath;
            if(File.Exists(combinedPath = Path.Combine(ManifestFolder, filename)))
            {
                return File.ReadAllText(combinedPath);
            }

            return GetStringFromPayloadFile_Localized(filename);
        }

        private static string GetStringFromPayloadFile_Localized(string filename)
        {
            string combinedPath = Path.Combine(ManifestFolder, filename);
            string parentPath = Directory.GetParent(combinedPath).FullName;
            filename = Path.GetFileName(filename);

            CultureInfo cultureToInspect = CultureInfo.CurrentUICulture;
            do
            {
                combinedPath = IO._Path.Combine(parentPath, cultureToInspect.Name, filename);
                if(File.Exists(combinedPath))
                {
                    return File.ReadAllText(combinedPath);
                }

                cultureToInspect = cultureToInspect.Parent;
            }
            while(cultureToInspect != null && !CultureInfo.InvariantCulture.Equals(cultureToInspect));

            return null;
        }

        /// <summary>
        /// Finds the strings by key using the given regex pattern.
        /// </summary>
        /// <param name="keyRegexPattern">The regex pattern.</param>
        public static Dictionary<string, string> FindStringsByKey(string keyRegexPattern)
        {
            return FindStrings(keyRegexPattern, null);
        }

        /// <summary>
        /// Finds the strings by value using the given regex pattern.
        /// </summary>
        /// <param name="valueRegexPattern">The regex pattern.</param>
        public static Dictionary<string, string> FindStringsByValue(string valueRegexPattern)
        {
            return FindStrings(null, valueRegexPattern);
        }

        /// <summary>
        /// Finds the strings by key using the given method. When the given method returns true, the key is added to the found strings.
        /// </summary>
        /// <param name="keyCondition">The condition.</param>
        public static Dictionary<string, string> FindStringsByKey(Predicate<string> keyCondition)
        {
            return FindStrings(keyCondition, null);
        }

        /// <summary>
        /// Finds the strings by value using the given method. When the given method returns true, the value is added to the found strings.
        /// </summary>
        /// <param name="valueCondition">The condition.</param>
        public static Dictionary<string, string> FindStringsByValue(Predicate<string> valueCondition)
        {
            return FindStrings(null, valueCondition);
        }

        /// <summary>
        /// Finds the strings in the bundle using the given regex patterns.
        /// </summary>
        /// <param name="keyRegexPattern">The key regex pattern.</param>
        /// <param name="valueRegexPattern">The value regex pattern.</param>
        public static Dictionary<string, string> FindStrings(string keyRegexPattern, string valueRegexPattern)
        {
            Predicate<string> keyCondition = null, valueCondition = null;

            if(keyRegexPattern != null)
            {
                keyCondition = key => Regex.IsMatch(key, keyRegexPattern);
            }

            if(valueRegexPattern != null)
            {
                valueCondition = value => Regex.IsMatch(value, valueRegexPattern);
            }

            return FindStrings(keyCondition, valueCondition);
        }

        /// <summary>
        /// Find the strings in the bundle using the given method(s). Pass null to ignore the given condition.
        /// </summary>
        /// <param name="keyCondition">The condition used to determines whether the value of the Key will be added to the result.</param>
        /// <param name="valueCondition">The condition used to determines whether the value will be added to the result.</param>
        /// <remarks>
        /// Technically we could be calling this method with null for both the value and the key. Although, this will not
        /// fail, it will result in a clone of all strings in all resource managers.
        /// </remarks>
        public static Dictionary<string, string> FindStrings(Predicate<string> keyCondition, Predicate<string> valueCondition)
        {
            // retrieve all strings
            Dictionary<string, string> allStrings = GetAllStrings();
            Dictionary<string, string> foundStrings = new Dictionary<string, string>();

            // search for matching keys
            if(keyCondition != null)
            {
                foreach(KeyValuePair<string, string> resource in allStrings)
                {
                    if(keyCondition(resource.Key))
                    {
                        foundStrings.Add(resource.Key, resource.Value);
                    }
                }
            }

            // search the remaining entries for matching value
            if(valueCondition != null)
            {
                foreach(KeyValuePair<string, string> resource in allStrings)
                {
                    // don't re-evaluate any resources that already match the key-condition
                    if(foundStrings.ContainsKey(resource.Key))
                        continue;

                    if(valueCondition(resource.Value))
                    {
                        foundStrings.Add(resource.Key, resource.Value);
                    }
                }
            }

            return foundStrings;
        }

        /// <summary>
        /// Gets all strings in the bundle.
        /// </summary>
        public static Dictionary<string, string> GetAllStrings()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            foreach(ResourceManager manager in ResourceManagers)
            {
                ResourceSet set = manager.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
                IDictionaryEnumerator enumerator = set.GetEnumerator();
                while(enumerator.MoveNext())
                {
                    if(enumerator.Value is string && !result.ContainsKey(enumerator.Key as string))
                    {
                        result.Add(enumerator.Key as string, enumerator.Value as string);
                    }
                }
            }

            return result;
        }
    }
}

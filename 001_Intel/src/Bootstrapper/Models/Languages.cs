/*
 * Maps the installer's three-letter language codes to culture names and localized display strings,
 * and keeps one shared UI culture in step across threads. GetList filters the built-in codes by
 * the engine variable DisableLanguage. GetDefaultIndex picks a start index from a stored registry
 * value, then from the thread's UI culture, and falls back to the first entry of
 * AppInfo.LanguageList. UpdateCulture stores the chosen culture under a lock, applies it to the
 * current and default thread culture, raises CultureChanged and refreshes AppInfo.
 * EnsureCurrentThreadCulture lets other threads catch up before they read resources.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using WixToolset.BootstrapperApplicationApi;

namespace Bootstrapper.Models;

internal static class Languages
{
    /// <summary>
    /// Built-in codes in a fixed order, which GetList keeps when it removes disabled entries.
    /// </summary>
    private static readonly List<string> DefaultList =
        new(9)
        {
            "ENU",
            "DEU",
            "ESP",
            "FRA",
            "JPN",
            "ITA",
            "KOR",
            "PTB",
            "CHS"
        };

    /// <summary>
    /// Last culture applied by UpdateCulture. It is null until a culture has been applied
    /// successfully, and it is read and written only under _cultureLock.
    /// </summary>
    private static CultureInfo? _currentCulture;
    private static readonly object _cultureLock = new();

    /// <summary>
    /// Raised with a null sender while _cultureLock is held, so other threads calling
    /// EnsureCurrentThreadCulture or GetCurrentCulture wait until the handlers finish.
    /// </summary>
    public static event EventHandler? CultureChanged;

    public static List<string> GetList()
    {
        var strLanguage = App.Engine.GetVariableString("DisableLanguage");
        // With no variable set, the shared DefaultList itself is returned rather than a copy.
        if (string.IsNullOrEmpty(strLanguage))
            return DefaultList;

        // Entries are trimmed, so "JPN, KOR" removes both codes and leaves seven. Matching is
        // exact and case-sensitive, so "jpn" removes nothing.
        var needRemove = strLanguage.Split(',',
            StringSplitOptions.RemoveEmptyEntries).Select(language => language.Trim()).ToList();

        return DefaultList.Except(needRemove).ToList();
    }


    public static List<string> GetDisplayList()
    {
        var displayList = new List<string>();
        // Display names follow AppInfo.LanguageList order, so a position here matches the indexes
        // GetDefaultIndex returns.
        foreach (var language in AppInfo.LanguageList)
            displayList.Add(GetDisplayLanguageString(language));
        App.Log(LogLevel.Verbose, "Generate display language list complete.");
        return displayList;
    }

    public static string GetDisplayLanguageString(string language)
    {
        // Copies the shared culture onto the calling thread first, so resource lookups that follow
        // the thread's UI culture return the selected language even on other threads.
        EnsureCurrentThreadCulture();

        var strLanguage = string.Empty;
        switch (language)
        {
            case "ENU":
                strLanguage = Resources.Resources.IDS_LANGUAGE_ENU;
                break;
            case "DEU":
                strLanguage = Resources.Resources.IDS_LANGUAGE_DEU;
                break;
            case "ESP":
                strLanguage = Resources.Resources.IDS_LANGUAGE_ESP;
                break;
            case "FRA":
                strLanguage = Resources.Resources.IDS_LANGUAGE_FRA;
                break;
            case "JPN":
                strLanguage = Resources.Resources.IDS_LANGUAGE_JPN;
                break;
            case "KOR":
                strLanguage = Resources.Resources.IDS_LANGUAGE_KOR;
                break;
            case "PTB":
                strLanguage = Resources.Resources.IDS_LANGUAGE_PTB;
                break;
            case "ITA":
                strLanguage = Resources.Resources.IDS_LANGUAGE_ITA;
                break;
            case "CHS":
                strLanguage = Resources.Resources.IDS_LANGUAGE_CHS;
                break;
        }

        // A code outside the nine handled cases yields an empty string.
        return strLanguage;
    }


    /// <summary>
    /// Returns an index into AppInfo.LanguageList. A stored value wins and its culture is applied
    /// at once. Otherwise the UI culture is mapped: "de-DE" gives "DEU", while an unmapped "de-AT"
    /// becomes "ENU".
    /// </summary>
    public static int GetDefaultIndex()
    {
        // First try to get the stored language from registry
        var storedLanguageIndex = GetStoredLanguageIndex();
        if (storedLanguageIndex >= 0)
        {
            App.Log(LogLevel.Verbose, $"Using previously stored language index: {storedLanguageIndex}");

            // Set the culture immediately when using stored language
            var selectedLanguage = AppInfo.LanguageList[storedLanguageIndex];
            var culture = GetCultureFromLanguage(selectedLanguage);
            UpdateCulture(culture);

            return storedLanguageIndex;
        }

        var uiCultureName = Thread.CurrentThread.CurrentUICulture.Name;
        App.Log(LogLevel.Verbose, "Current UI culture is " + uiCultureName + ".");
        var language = GetLanguageFromCulture(uiCultureName);
        // IndexOf returns -1 when the mapped code is absent from the list, for example when
        // DisableLanguage removed it. Only then does the code apply index 0's culture here. A
        // found index is returned without calling UpdateCulture.
        var index = AppInfo.LanguageList.IndexOf(language);
        if (index < 0)
        {
            index = 0;
            var selectedLanguage = AppInfo.LanguageList[index];
            var culture = GetCultureFromLanguage(selectedLanguage);
            UpdateCulture(culture);
        }

        return index;
    }

    public static void UpdateCulture(string? culture = null)
    {
        // A null or empty argument re-applies the culture of the current AppInfo.LanguageIndex.
        if (string.IsNullOrEmpty(culture)) 
            culture = GetCultureFromLanguage(AppInfo.LanguageList[AppInfo.LanguageIndex]);
        
        lock (_cultureLock)
        {
            try
            {
                // An unknown culture name throws here before any state changes. The previous
                // culture then stays in effect and the failure is only logged.
                var newCulture = new CultureInfo(culture);
                _currentCulture = newCulture;
                Thread.CurrentThread.CurrentUICulture = newCulture;
                // Setting the default makes threads created later start in this culture. Threads
                // that are already running rely on EnsureCurrentThreadCulture.
                CultureInfo.DefaultThreadCurrentUICulture = newCulture;
                App.Log(LogLevel.Verbose, "Set current culture to " + culture + ".");
                CultureChanged?.Invoke(null, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                App.Log(LogLevel.Error, "Failed to set current culture.");
                App.Log(LogLevel.Error, ex.Message);
            }
        }
        
        // Runs outside the lock, even when applying the culture failed.
        AppInfo.UpdateForLocalization();
    }

    public static void EnsureCurrentThreadCulture()
    {
        lock (_cultureLock)
        {
            // Compares by reference and assigns only when the thread holds a different CultureInfo
            // object. Before the first successful UpdateCulture it does nothing.
            if (_currentCulture != null && !ReferenceEquals(Thread.CurrentThread.CurrentUICulture, _currentCulture))
                Thread.CurrentThread.CurrentUICulture = _currentCulture;
        }
    }

    public static CultureInfo GetCurrentCulture()
    {
        lock (_cultureLock)
        {
            return _currentCulture ?? Thread.CurrentThread.CurrentUICulture;
        }
    }

    private static int GetStoredLanguageIndex()
    {
        try
        {
            // Reads the value "Language" under HKLM with WOW6432Node written into the path. The
            // subkey name comes from the engine variable LanguageRegistryParent. A missing key or
            // value yields an empty string.
            var languageValue = RegistryActions.GetKeyValue(RegistryHive.LocalMachine,
                $@"SOFTWARE\WOW6432Node\{App.Engine.GetVariableString("LanguageRegistryParent")}", "Language");
            App.Log(LogLevel.Verbose, "Retrieved language value from registry: " + languageValue);

            if (!string.IsNullOrEmpty(languageValue))
            {
                // The registry stores the Windows LCID as a numeric value, convert LCID back to our language format
                // Try to parse as LCID first
                string? language = null;
                // For example, "1031" parses as an LCID and maps through de-DE to "DEU". "FRA" is
                // not numeric and is used directly as the code.
                if (int.TryParse(languageValue, out var lcid))
                {
                    App.Log(LogLevel.Verbose, $"Parsing registry value as LCID: {lcid}");
                    language = GetLanguageFromLCID(lcid);
                }
                else
                {
                    // If not numeric, assume it's already in our format
                    App.Log(LogLevel.Verbose, "Treating registry value as language short name: " + languageValue);
                    language = languageValue;
                }

                // A code that is valid but removed through DisableLanguage is rejected here, just
                // like an unknown one.
                if (!string.IsNullOrEmpty(language) && AppInfo.LanguageList.Contains(language))
                {
                    var index = AppInfo.LanguageList.IndexOf(language);
                    App.Log(LogLevel.Verbose, $"Found supported language '{language}' at index: {index}");
                    return index;
                }

                App.Log(LogLevel.Error,
                    "Language '" + language + "' is not supported. Available languages: " +
                    string.Join(", ", AppInfo.LanguageList));
            }
            else
            {
                App.Log(LogLevel.Verbose, "No language value found in registry.");
            }
        }
        catch (Exception ex)
        {
            App.Log(LogLevel.Error, "Failed to retrieve stored language from registry: " + ex.Message);
        }

        // -1 covers a missing value, an unsupported code and any exception, and tells
        // GetDefaultIndex to fall back to the UI culture.
        return -1;
    }

    /// <summary>
    ///     Convert Windows LCID back to our language format
    /// </summary>
    private static string? GetLanguageFromLCID(int lcid)
    {
        // Try to get culture info from LCID use CultureInfo to find the culture name
        try
        {
            // GetLanguageFromCulture never returns null, so the LCID table below is reached only
            // when GetCultureInfo throws on an LCID.
            var culture = CultureInfo.GetCultureInfo(lcid);
            var cultureName = culture.Name;
            App.Log(LogLevel.Verbose, $"LCID {lcid} corresponds to culture: {cultureName}");
            return GetLanguageFromCulture(cultureName);
        }
        catch (Exception ex)
        {
            App.Log(LogLevel.Error, $"Failed to convert LCID {lcid} to language: {ex.Message}");
        }

        return lcid switch
        {
            // https://learn.microsoft.com/en-us/openspecs/windows_protocols/ms-lcid/70feba9f-294e-491e-b6eb-56532684c37f
            1033 => "ENU",
            1031 => "DEU",
            1034 => "ESP",
            1036 => "FRA",
            1041 => "JPN",
            1040 => "ITA",
            1042 => "KOR",
            1046 => "PTB",
            2052 => "CHS",
            _ => null
        };
    }

    /// <summary>
    /// Unmapped cultures, including other regions of a listed language such as "fr-CA", map to
    /// "ENU".
    /// </summary>
    private static string GetLanguageFromCulture(string culture)
    {
        // https://microsoft.github.io/msix-packaging/AppxPackaging.html#appx-and-msix-language-tags
        return culture switch
        {
            "en-US" => "ENU",
            "de-DE" => "DEU",
            "es-ES" => "ESP",
            "fr-FR" => "FRA",
            "ja-JP" => "JPN",
            "ko-KR" => "KOR",
            "pt-BR" => "PTB",
            "it-IT" => "ITA",
            "zh-CN" => "CHS",
            // Handle regional variations
            "es-ES_tradnl" => "ESP",
            _ => "ENU"
        };
    }

    /// <summary>
    /// "ESP" maps to "es-ES_tradnl", which GetLanguageFromCulture maps back to "ESP". Unknown codes
    /// become "en-US".
    /// </summary>
    private static string GetCultureFromLanguage(string language)
    {
        // Convert our language codes to proper culture names
        return language switch
        {
            "ENU" => "en-US",
            "DEU" => "de-DE",
            "ESP" => "es-ES_tradnl",
            "FRA" => "fr-FR",
            "JPN" => "ja-JP",
            "KOR" => "ko-KR",
            "PTB" => "pt-BR",
            "ITA" => "it-IT",
            "CHS" => "zh-CN",
            _ => "en-US"
        };
    }
}

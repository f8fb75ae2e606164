/*
 * Reads and writes registry values and lists subkeys under a chosen hive, using the 64-bit view by
 * default or the 32-bit view when bIsRegistryView64 is false. Each method opens the base key
 * through OpenRootKey and then the named subkey. Each catches every exception, logs it and returns
 * a neutral result: an empty string, false or an empty list. A missing key is handled the same
 * way, except that UpdateRegistryValue creates it.
 */
using Microsoft.Win32;
using WixToolset.BootstrapperApplicationApi;

namespace Bootstrapper.Models;

internal static class RegistryActions
{
    public static string GetKeyValue(RegistryHive regHiveRoot, string strParentKey, string strKeyName, bool bIsRegistryView64 = true)
    {
        var value = string.Empty;

        RegistryKey? regRootKey = null;
        try
        {
            regRootKey = OpenRootKey(regHiveRoot, bIsRegistryView64);
            // regRootKey is replaced by the read-only subkey, which is null when the path does not
            // exist; that case returns an empty string.
            if (regRootKey is not null) regRootKey = regRootKey.OpenSubKey(strParentKey);

            if (regRootKey is null)
                return value;

            var result = regRootKey.GetValue(strKeyName);
            // An absent value gives null and leaves the result empty. Other value kinds are
            // converted to text with ToString.
            if (result is not null)
                value = result.ToString();
        }
        catch (Exception ex)
        {
            App.Log(LogLevel.Error, $"Failed to read value from key {strParentKey}\\{strKeyName} with exception: {ex.Message}");
        }

        regRootKey?.Close();

        return value;
    }


    public static bool UpdateRegistryValue(RegistryHive regHiveRoot, string strkey, string strValueName, object objValue, bool bIsRegistryView64 = true)
    {
        var result = true;
        RegistryKey? regRootKey = null;
        RegistryKey? subKey = null;
        try
        {
            regRootKey = OpenRootKey(regHiveRoot, bIsRegistryView64);

            // Opened writable. A missing key is created along with any missing parent keys, and a
            // denied write ends in the catch and returns false.
            subKey = regRootKey.OpenSubKey(strkey, true);
            if (subKey is null)
                subKey = regRootKey.CreateSubKey(strkey, true);

            // SetValue picks the registry kind from the object's type; for example, an int is
            // stored as a DWORD and a string as a string value.
            subKey.SetValue(strValueName, objValue);
        }
        catch (Exception ex)
        {
            result = false;
            App.Log(LogLevel.Error, $"Failed to update value from key {strkey}\\{strValueName} with exception: {ex.Message}");
        }

        subKey?.Close();
        regRootKey?.Close();

        return result;
    }


    public static List<string> GetSubKeyNames(RegistryHive regHiveRoot, string strParentKey, bool bIsRegistryView64 = true)
    {
        var strSubKeyNames = new List<string>();

        RegistryKey? regRootKey = null;
        try
        {
            regRootKey = OpenRootKey(regHiveRoot, bIsRegistryView64);

            if (regRootKey is not null) regRootKey = regRootKey.OpenSubKey(strParentKey);

            if (regRootKey is null)
                return strSubKeyNames;
            // Only the names of direct child keys are returned, not deeper levels.
            strSubKeyNames.AddRange(regRootKey.GetSubKeyNames());
        }
        catch (Exception ex)
        {
            App.Log(LogLevel.Error, "Failed to read subkeys from key " + strParentKey + " with exception: " + ex.Message);
        }

        regRootKey?.Close();

        return strSubKeyNames;
    }

    private static RegistryKey OpenRootKey(RegistryHive regHive, bool bIsRegistryView64 = true)
    {
        var view = RegistryView.Registry64;

        if (!bIsRegistryView64) view = RegistryView.Registry32;

        return RegistryKey.OpenBaseKey(regHive, view);
    }
}

/*
 * Checks that a brand value read from the local-machine registry agrees with the bundle's Brand
 * variable, and keeps the result in CheckBrandPass.
 */
using Microsoft.Win32;
using WixToolset.BootstrapperApplicationApi;

namespace Bootstrapper.Models
{
    internal static class CustomActions
    {
        public static bool CheckBrandPass { get; set; }

        public static bool CheckBrand()
        {
            var subKey = @"SOFTWARE\WOW6432Node\TOOLS";
            var valueName = "BRAND";
            var pass = true;
            var brand = RegistryActions.GetKeyValue(RegistryHive.LocalMachine, subKey, valueName, true);
            // A missing or empty registry value passes; only a different non-empty value fails,
            // and the comparison is case-sensitive.
            if (!string.IsNullOrEmpty(brand) && brand != AppInfo.Brand)
            {
                pass = false;
                App.Log(LogLevel.Standard, $"Current brand is {brand}, expect is {AppInfo.Brand}.");
            }
            
            CheckBrandPass = pass;

            App.Log(LogLevel.Standard, $"Checking brand end with {pass}.");

            return pass;
        }
    }
}

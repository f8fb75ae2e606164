/*
 * Status codes of the engine (HRESULTs) and the codes IIF custom actions report in their MSI
 * messages: a record field "IIFCustomActionError_<code>" overrides the setup's exit code,
 * "IIFCustomActionInfo_<code>" tells of a result such as 3010.
 */
using System.Collections.Generic;

namespace Intel.Deployment.Bootstrapper
{
    public static class HResult
    {
        public static bool Succeeded(int status)
        {
            return status >= 0;
        }
    }

    public static class CustomActionProperties
    {
        public const string ErrorIndicator = "IIFCustomActionError_";
        public const string InfoIndicator = "IIFCustomActionInfo_";

        public static bool IsIIFCustomActionError(IList<string> data, ref int errorCode)
        {
            return TryGetCode(data, ErrorIndicator, ref errorCode);
        }

        public static bool IsIIFCustomActionInfo(IList<string> data, ref int result)
        {
            return TryGetCode(data, InfoIndicator, ref result);
        }

        private static bool TryGetCode(IList<string> data, string indicator, ref int code)
        {
            if (data != null)
            {
                foreach (var field in data)
                {
                    int value;
                    if (field != null && field.StartsWith(indicator) && int.TryParse(field.Substring(indicator.Length), out value))
                    {
                        code = value;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

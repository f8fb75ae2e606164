/*
 * Exposes the native library's Render entry point as a static method.
 */
using System.Runtime.InteropServices;

namespace Bootstrapper
{
    public class InterfaceLoad
    {
        /// <summary>
        /// The library loads on first call; if missing, that call throws DllNotFoundException.
        /// </summary>
        [DllImport(@".\bin\Interface.dll", EntryPoint = "Render")]
        public static extern void Render();
    }
}

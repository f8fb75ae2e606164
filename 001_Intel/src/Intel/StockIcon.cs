/*
 * Icons of the Windows shell's stock set, as WPF bitmaps (SHGetStockIconInfo).
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Each read of Shield asks the shell for the icon again and returns a new bitmap; nothing is
    /// cached.
    /// </summary>
    public static class StockIcon
    {
        private const uint SIID_SHIELD = 77;
        private const uint SHGSI_ICON = 0x100;
        private const uint SHGSI_SMALLICON = 0x1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysIconIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetStockIconInfo(uint siid, uint uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static BitmapSource Shield
        {
            get { return Get(SIID_SHIELD); }
        }

        private static BitmapSource Get(uint id)
        {
            var info = new SHSTOCKICONINFO();
            // The shell needs cbSize set to the structure's size before the call.
            info.cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO));
            // A failing HRESULT is thrown as an exception before there is any handle to free.
            Marshal.ThrowExceptionForHR(SHGetStockIconInfo(id, SHGSI_ICON | SHGSI_SMALLICON, ref info));
            try
            {
                var bitmap = Imaging.CreateBitmapSourceFromHIcon(info.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // Once frozen, the bitmap can be used from any thread, not only the thread that
                // made it.
                bitmap.Freeze();
                return bitmap;
            }
            finally
            {
                // The icon handle is destroyed whether or not the conversion succeeded, because
                // the caller owns the handle the shell returned.
                DestroyIcon(info.hIcon);
            }
        }
    }
}

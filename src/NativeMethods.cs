/*
 * Declares the Win32 functions the collection calls: the executable tied to a file association
 * from shlwapi, memory status from kernel32, and a display's device capabilities from gdi32.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CalvaRo
{
    /// <summary>
    /// The Win32 functions that the collection calls.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// pcchOut passes the buffer's size in characters in and returns the length that is needed
        /// or written.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint AssocQueryString(uint flags, AssociationString str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, ref uint pcchOut);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX lpBuffer);

        /// <summary>
        /// A handle from CreateDC has to be released with DeleteDC once GetDeviceCaps has read from
        /// it.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        internal static extern int GetDeviceCaps(IntPtr hdc, DeviceCap nIndex);
    }
}

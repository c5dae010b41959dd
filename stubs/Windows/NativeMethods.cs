// Stand-in for the Win32 functions (shlwapi, kernel32, gdi32) that CalvaRo calls, for builds off Windows:
// associations from Mono's registry, memory from /proc/meminfo, screens from System.Windows.Forms.Screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CalvaRo
{
    internal static class NativeMethods
    {
        private const uint NoAssociation = 0x80070483;

        private static readonly Dictionary<IntPtr, Screen> deviceContexts = new Dictionary<IntPtr, Screen>();

        private static int lastDeviceContext;

        /// <summary>
        /// Answers the executable of HKCR\progId\shell\open\command: with a null buffer S_FALSE and
        /// the length with its terminator, with a buffer S_OK and the path.
        /// </summary>
        internal static uint AssocQueryString(uint flags, AssociationString str, string pszAssoc, string pszExtra, StringBuilder pszOut, ref uint pcchOut)
        {
            string command;
            using (var commandKey = Registry.ClassesRoot.OpenSubKey(pszAssoc + @"\shell\open\command"))
            {
                command = commandKey?.GetValue(null) as string;
            }

            if (str != AssociationString.Executable || string.IsNullOrWhiteSpace(command))
            {
                return NoAssociation;
            }

            command = command.Trim();
            string executable = command.StartsWith("\"")
                ? command.Substring(1).Split('"')[0]
                : command.Split(' ')[0];
            pcchOut = (uint)executable.Length + 1;
            if (pszOut == null)
            {
                return 1;
            }

            pszOut.Append(executable);
            return 0;
        }

        internal static bool GlobalMemoryStatusEx(MEMORYSTATUSEX lpBuffer)
        {
            var values = File.ReadAllLines("/proc/meminfo")
                .Select(line => line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .ToDictionary(parts => parts[0], parts => ulong.Parse(parts[1]) * 1024);
            lpBuffer.ullTotalPhys = values["MemTotal"];
            lpBuffer.ullAvailPhys = values["MemAvailable"];
            lpBuffer.dwMemoryLoad = (uint)(100 - (lpBuffer.ullAvailPhys * 100 / lpBuffer.ullTotalPhys));
            return true;
        }

        internal static IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData)
        {
            Screen screen = Screen.AllScreens.FirstOrDefault(s => s.DeviceName == lpszDevice);
            if (screen == null)
            {
                return IntPtr.Zero;
            }

            var handle = new IntPtr(++lastDeviceContext);
            deviceContexts[handle] = screen;
            return handle;
        }

        internal static bool DeleteDC(IntPtr hdc)
        {
            return deviceContexts.Remove(hdc);
        }

        /// <summary>
        /// Without display scaling here, the physical and the logical height are the screen's height.
        /// </summary>
        internal static int GetDeviceCaps(IntPtr hdc, DeviceCap nIndex)
        {
            return deviceContexts.TryGetValue(hdc, out Screen screen) ? screen.Bounds.Height : 0;
        }
    }
}

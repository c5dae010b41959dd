using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CalvaRo
{
    /// <summary>
    /// Provides methods to collect system information.
    /// </summary>
    public static class SystemInfo
    {
        /// <summary>
        /// Multiplying by this converts bytes to mebibytes; for example 52428800 bytes times
        /// 1/1048576 gives 50.
        /// </summary>
        private static readonly double ByteToMegaByteFactor = 1d / Math.Pow(1024, 2);

        /// <summary>
        /// Maps the OfficeAppType name to the process name without the .exe extension. Every
        /// OfficeAppType member needs an entry here, or the lookup in GetProcessMemoryUsageInfo
        /// throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> appProcessNames = new Dictionary<string, string>
                                                                               {
                                                                                       { "Excel", "excel" },
                                                                                       { "Word", "winword" },
                                                                                       { "PowerPoint", "powerpnt" },
                                                                               };

        /// <summary>
        /// Gets the summary information.
        /// </summary>
        /// <param name="officeAppType">The office app whose processes are reported.</param>
        /// <returns>The system information summary.</returns>
        public static string GetSummaryInfo(OfficeAppType officeAppType)
        {
            var systemInfo = new StringBuilder();

            // Each section is appended as one line. The screen section already ends with a
            // newline, so it goes last and uses Append instead of AppendLine.
            systemInfo.AppendLine(string.Format(CultureInfo.CurrentCulture, Strings.SectionHeader, Strings.SystemInfoHeader));
            systemInfo.AppendLine(WindowsVersionText);
            systemInfo.AppendLine(WindowsPlatformText);
            systemInfo.AppendLine(NetFrameworkVersion);
            systemInfo.AppendLine(GetEdgeWebView2RuntimeVersionInfo());
            systemInfo.AppendLine(SecureProtocolInfo);
            systemInfo.AppendLine(MemoryDetails);
            // This is the only section that depends on officeAppType.
            systemInfo.AppendLine(GetProcessMemoryUsageInfo(officeAppType));
            // AntivirusInfo, UserAccountControlState and SecureProtocolInfo may return null, and
            // AppendLine then writes an empty line.
            systemInfo.AppendLine(AntivirusInfo);
            systemInfo.AppendLine(DomainJoinState);
            systemInfo.AppendLine(UserAccountControlState);
            systemInfo.Append(ScreenInfo);

            return systemInfo.ToString();
        }

        /// <summary>
        /// Gets the windows version.
        /// </summary>
        /// <value>
        /// The windows version.
        /// </value>
        public static string WindowsVersionText => string.Format(
            CultureInfo.CurrentCulture, Strings.SystemInfoWindowsVersionInfo,
            Environment.OSVersion.ToString());

        /// <summary>
        /// This reports the bitness of the operating system, not the bitness of this process.
        /// </summary>
        public static string WindowsPlatformText => string.Format(
            CultureInfo.CurrentCulture, Strings.SystemInfoPlatformInfo,
            Environment.Is64BitOperatingSystem ? "x64" : "x86");

        /// <summary>
        /// Gets the net framework version.
        /// </summary>
        /// <value>
        /// The net framework version.
        /// </value>
        public static string NetFrameworkVersion
        {
            // The Release value sits under the v4\Full key in the 32-bit view. A missing key, or a
            // Release value that is not a DWORD, falls through to the not-found text.
            get
            {
                // Opens the registry key for the .NET Framework entry.
                using (RegistryKey subKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                                                       .OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
                {
                    if (subKey != null)
                    {
                        object releaseValue = subKey.GetValue("Release");
                        // A REG_DWORD value comes back as a boxed int, so other value types are
                        // skipped by this pattern match.
                        if (releaseValue is int releaseKey)
                        {
                            return string.Format(
                                CultureInfo.CurrentCulture, Strings.SystemInfoNetFrameworkVersion,
                                CheckFor45DotVersion(releaseKey), releaseKey);
                        }
                    }
                }

                return Strings.SystemInfoNetFrameworkExpectedVersionNotFound;
            }
        }

        /// <summary>
        /// Gets the memory details.
        /// </summary>
        /// <value>
        /// The memory details.
        /// </value>
        public static string MemoryDetails
        {
            // Returns an empty string if the native call fails.
            get
            {
                MEMORYSTATUSEX memoryDetail = new MEMORYSTATUSEX();

                if (NativeMethods.GlobalMemoryStatusEx(memoryDetail))
                {
                    // Integer division truncates, so 17179869184 bytes becomes 16384 MB, and
                    // 1572863 bytes becomes 1 MB.
                    ulong totalMemory = memoryDetail.ullTotalPhys / 1024 / 1024;
                    ulong freeMemory = memoryDetail.ullAvailPhys / 1024 / 1024;

                    // The invariant culture is used here, while the other sections use the current
                    // culture.
                    return string.Format(
                        CultureInfo.InvariantCulture, Strings.SystemInfoMemoryDetailFormat, totalMemory, freeMemory,
                        memoryDetail.dwMemoryLoad);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the status of the domain join.
        /// </summary>
        /// <value>
        /// The status of the domain join.
        /// </value>
        public static string DomainJoinState
        {
            // This binds to the local machine's Win32_ComputerSystem instance by name. If the WMI
            // query fails, the exception reaches the caller.
            get
            {
                using (ManagementObject win32ComputerSystem = new ManagementObject("Win32_ComputerSystem.Name='" + Environment.MachineName + "'"))
                {
                    win32ComputerSystem.Get();
                    // If the text does not parse, partOfDomain stays false and the machine is
                    // reported as not joined.
                    bool.TryParse(win32ComputerSystem["PartOfDomain"].ToString(), out bool partOfDomain);
                    return partOfDomain ? Strings.SystemInfoComputerJoinedToDomain : Strings.SystemInfoComputerNotJoinedToDomain;
                }
            }
        }

        /// <summary>
        /// Gets the antivirus information.
        /// </summary>
        /// <value>
        /// The antivirus information.
        /// </value>
        public static string AntivirusInfo
        {
            // SecurityCenter2 exists only on client editions of Windows. The loop returns only the
            // first product found, and it returns null if none is registered.
            get
            {
                try
                {
                    // Queries the root\SecurityCenter2 namespace and retrieves the AntiVirusProduct class.
                    using (var antivirusInfo =
                               new ManagementObjectSearcher(
                                   @"\\" + Environment.MachineName + @"\root\SecurityCenter2",
                                   "select displayName from AntiVirusProduct"))
                    {
                        foreach (ManagementBaseObject baseObject in antivirusInfo.Get())
                        {
                            return string.Format(
                                CultureInfo.CurrentCulture, Strings.SystemInfoAntivirusInfo,
                                baseObject.Properties["displayName"].Value);
                        }
                    }
                }
                catch (ManagementException)
                {
                    // The namespace is missing on server editions of Windows, which report no antivirus.
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the state of the user account control.
        /// </summary>
        /// <value>
        /// The state of the user account control.
        /// </value>
        public static string UserAccountControlState
        {
            // Returns null when the policy key or its EnableLUA value is missing.
            get
            {
                using (RegistryKey userAccountControlKey =
                           Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
                {
                    if (userAccountControlKey?.GetValue("EnableLUA") != null)
                    {
                        // A value that does not parse leaves state at 0, which is reported as
                        // disabled. Any non-zero value counts as enabled.
                        int.TryParse(userAccountControlKey.GetValue("EnableLUA").ToString(), out int state);
                        return Convert.ToBoolean(state)
                                   ? Strings.SystemInfoUserAccountControlEnabled
                                   : Strings.SystemInfoUserAccountControlDisabled;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the screen information.
        /// </summary>
        /// <value>
        /// The screen information.
        /// </value>
        public static string ScreenInfo
        {
            get
            {
                var screenInfoSummary = new StringBuilder();
                screenInfoSummary.AppendLine(Strings.SystemInfoScreenResolutionAndScalingInfo);

                // Each screen gets one line. A device context that cannot be created is reported
                // with the Unknown scaling text.
                foreach (Screen screen in Screen.AllScreens)
                {
                    IntPtr hdc = IntPtr.Zero;
                    try
                    {
                        // Create device context for current display
                        hdc = NativeMethods.CreateDC(null, screen.DeviceName, null, IntPtr.Zero);

                        var scalingFactor = 0f;
                        if (hdc != IntPtr.Zero)
                        {
                            // The ratio is turned into a percentage, so a ratio of 1.5 shows as
                            // 150.
                            scalingFactor = GetScalingFactor(hdc) * 100;
                        }

                        screenInfoSummary.AppendFormat(
                                CultureInfo.CurrentCulture, Strings.SystemInfoScreenInfoFormat, screen.DeviceName,
                                screen.Bounds.Size.ToString(),
                                (scalingFactor > 0 ? scalingFactor.ToString() : Strings.Unknown))
                            .AppendLine();
                    }
                    finally
                    {
                        // Delete the device context for the current display
                        if (hdc != IntPtr.Zero)
                        {
                            // Every context created by CreateDC is released here, even when
                            // formatting throws.
                            NativeMethods.DeleteDC(hdc);
                        }
                    }
                }

                return screenInfoSummary.ToString();
            }
        }

        /// <summary>
        /// Gets the secure protocol information.
        /// </summary>
        /// <value>
        /// The secure protocol information.
        /// </value>
        public static string SecureProtocolInfo
        {
            get
            {
                using (RegistryKey protocolKey =
                           Registry.CurrentUser.OpenSubKey(
                               @"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings"))
                {
                    // Returns null when the key or its SecureProtocols value is missing.
                    if (protocolKey?.GetValue("SecureProtocols") != null)
                    {
                        int.TryParse(protocolKey.GetValue("SecureProtocols").ToString(), out int secureProtocol);
                        // Only the 0x800 bit of this bitmask is tested, and the other bits are
                        // ignored.
                        return (secureProtocol & 0x800) == 0x800
                                   ? Strings.SystemInfoTransportLevelSecurityEnabled
                                   : Strings.SystemInfoTransportLevelSecurityNotEnabled;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the edge web view2 runtime information.
        /// </summary>
        /// <value>
        /// The edge web view2 runtime information.
        /// </value>
        public static string GetEdgeWebView2RuntimeVersionInfo()
        {
            // The local function below assigns this variable. The caller disposes it only when a
            // key was found.
            RegistryKey productKey = null;

            void GetProductKey(RegistryHive registryHive, RegistryView registryView)
            {
                using (var localMachine = RegistryKey.OpenBaseKey(registryHive, registryView))
                {
                    // The key of WebView2 in registry.
                    // For more details, see: https://learn.microsoft.com/en-us/microsoft-edge/webview2/concepts/distribution#details-about-the-fixed-version-runtime-distribution-mode
                    productKey = localMachine?.OpenSubKey(
                        @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}");
                }
            }

            // When the runtime is installed, the value is a non-empty string, such as "92.0.902.62".
            // When the runtime is not installed, the value doesn't exist or is an empty string ("").
            // For per-system installed webview, it's in 32 bit view from HKEY_LOCAL_MACHINE.
            var isPerMachineProductKey = true;
            // The per-machine install is looked up first, and its key takes precedence over a
            // per-user key.
            GetProductKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            if (productKey == null)
            {
                // The per-user install is checked only when no per-machine key exists.
                GetProductKey(RegistryHive.CurrentUser, RegistryView.Default);
                isPerMachineProductKey = false;
            }

            if (productKey == null)
            {
                return Strings.SystemInfoEdgeWebView2RuntimeVersionNotFound;
            }
            else
            {
                using (productKey)
                {
                    // A missing pv value is shown as Unknown. An empty string is printed as is.
                    string pv = productKey.GetValue("pv")?.ToString() ?? Strings.Unknown;
                    return string.Format(
                        CultureInfo.CurrentCulture, Strings.SystemInfoEdgeWebView2RuntimeVersion, pv,
                        isPerMachineProductKey ? Strings.PerMachine : Strings.PerUser);
                }
            }
        }

        /// <summary>
        /// Gets the process memory usage information.
        /// </summary>
        /// <value>
        /// The process memory usage information.
        /// </value>
        public static string GetProcessMemoryUsageInfo(OfficeAppType officeAppType)
        {
            double memoryTotalSpace = 0;
            // The enum name selects the process name, for example Word selects "winword".
            Process[] processes = Process.GetProcessesByName(appProcessNames[officeAppType.ToString()]);
            var processMemorySpaceUsedSummary = new StringBuilder();

            processMemorySpaceUsedSummary.AppendLine(string.Format(CultureInfo.CurrentCulture, Strings.SystemInfoProcessMemoryInfoHeader, officeAppType));

            if (processes.Length == 0)
            {
                processMemorySpaceUsedSummary.AppendLine(string.Format(CultureInfo.CurrentCulture, Strings.SystemInfoProcessMemoryInfoNotFound, officeAppType));

                return processMemorySpaceUsedSummary.ToString();
            }

            foreach (Process process in processes)
            {
                // Each Process is disposed after it is read, because GetProcessesByName hands out
                // one handle per process.
                using (process)
                {
                    // Refresh makes sure the memory figures are current when they are read.
                    process.Refresh();
                    // The value is rounded up to whole MB, so a process using 1 byte counts as 1
                    // MB. The total is therefore the sum of rounded-up values.
                    var processMemorySpaceInMB = Math.Ceiling(process.PrivateMemorySize64 * ByteToMegaByteFactor);
                    memoryTotalSpace = memoryTotalSpace + processMemorySpaceInMB;
                    processMemorySpaceUsedSummary
                    .AppendLine(
                        string.Format(
                            CultureInfo.CurrentCulture, Strings.SystemInfoProcessMemoryInfoDetails, process.Id, processMemorySpaceInMB, process.MainWindowTitle));
                }
            }

            processMemorySpaceUsedSummary
            .AppendLine(string.Format(CultureInfo.CurrentCulture, Strings.SystemInfoProcessTotalMemoryInfo, officeAppType, memoryTotalSpace));

            return processMemorySpaceUsedSummary.ToString();
        }

        /// <summary>
        /// Gets the scaling factor.
        /// </summary>
        /// <param name="deviceContext">The device context.</param>
        /// <returns>scaling factor of the device</returns>
        private static float GetScalingFactor(IntPtr deviceContext)
        {
            int physicalScreenHeight = NativeMethods.GetDeviceCaps(deviceContext, DeviceCap.VERTRES);
            // The physical desktop height is divided by the logical height. For example 2160 /
            // 1440 gives 1.5. A zero VERTRES gives infinity or NaN, and the caller shows NaN as
            // Unknown because NaN > 0 is false.
            return (float)NativeMethods.GetDeviceCaps(deviceContext, DeviceCap.DESKTOPVERTRES) / physicalScreenHeight;
        }

        /// <summary>
        /// The thresholds are checked from highest to lowest, so the first match is the newest
        /// version whose minimum Release value is reached.
        /// </summary>
        private static string CheckFor45DotVersion(int releaseKey)
        {
            if (releaseKey >= 533320)
            {
                return "4.8.1 or later";
            }

            if (releaseKey >= 528040)
            {
                return "4.8 or later";
            }

            if (releaseKey >= 461808)
            {
                return "4.7.2 or later";
            }

            if (releaseKey >= 461308)
            {
                return "4.7.1 or later";
            }

            if (releaseKey >= 460798)
            {
                return "4.7 or later";
            }

            if (releaseKey >= 394802)
            {
                return "4.6.2 or later";
            }

            if (releaseKey >= 394254)
            {
                return "4.6.1 or later";
            }

            if (releaseKey >= 393295)
            {
                return "4.6 or later";
            }

            if (releaseKey >= 379893)
            {
                return "4.5.2 or later";
            }

            if (releaseKey >= 378675)
            {
                return "4.5.1 or later";
            }

            if (releaseKey >= 373389)
            {
                return "4.5 or later";
            }

            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return ".NET 4.5 is not installed";
        }
    }

    /// <summary>
    /// The values are the GetDeviceCaps index constants.
    /// </summary>
    public enum DeviceCap
    {
        /// <summary>
        /// Physical Height in device units
        /// </summary>
        VERTRES = 10,

        /// <summary>
        /// Physical Height (in pixels) of the screen
        /// </summary>
        DESKTOPVERTRES = 117,
      }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace CalvaRo
{
    public static class OfficeHelper
    {
        /// <summary>
        /// Entries are indexed by (int)OfficeAppType, so their order must match the enum's numeric
        /// values.
        /// </summary>
        private static readonly OfficeApplicationProperties[] appProperties = new OfficeApplicationProperties[]
                      {
                         new OfficeApplicationProperties("Microsoft Excel", "Excel", "Excel.Sheet", "excel.exe"),
                         new OfficeApplicationProperties("Microsoft Word", "Word", "Word.Document", "winword.exe"),
                         new OfficeApplicationProperties("Microsoft PowerPoint", "PowerPoint", "PowerPoint.Show", "powerpnt.exe")                         
                      };


        /// <summary>
        /// Static field initializers run in textual order, so appProperties must stay declared
        /// above this field, or it would still be null when GetOfficeProductInfo runs.
        /// </summary>
        private static ApplicationInfo[] officeProductInfo = GetOfficeProductInfo();   /* Initialise office product info once */



        private struct OfficeApplicationProperties
        {
            public string Name { get; set; }
            public string Identifier { get; set; }
            public string DocumentProgId { get; set; }
            public string ExecutableName { get; set; }

            public OfficeApplicationProperties(string name, string identifier, string progId, string executable)
                : this()
            {
                Name = name;
                Identifier = identifier;
                DocumentProgId = progId;
                ExecutableName = executable;
            }
        }

        /// <summary>
        /// Gets detailed information about specified application
        /// </summary>
        /// <param name="type">Office Application type</param>
        /// <returns></returns>
        public static ApplicationInfo GetApplicationInfo(OfficeAppType type)
        {
            return officeProductInfo[(int)type];
        }        
        
        /// <summary>
        /// Check if the application is installed on the system
        /// </summary>
        /// <param name="type">Office Application type</param>
        /// <returns></returns>
        public static bool IsApplicationInstalled(OfficeAppType type)
        {
            // Version stays null when no executable was found for the ProgID, so null means not
            // installed.
            return officeProductInfo[(int)type].Version != null;
        }

        /// <summary>
        /// Gets the version of the installed application
        /// </summary>
        /// <param name="type">Office Application type</param>
        /// <returns></returns>
        public static OfficeVersion GetApplicationVersion(OfficeAppType type)
        {
            ApplicationInfo info = officeProductInfo[(int)type];

            if (info == null)
                return OfficeVersion.NotInstalled;

            if (info.Version == null)
                return OfficeVersion.NotInstalled;

            // Only majors 11, 12, 14 and 15 map to named releases. Above 15 gives LaterVersion. 13
            // and anything below 11 give NotInstalled.
            switch (info.Version.Major)
            {
                case 11:
                    return OfficeVersion.Office2003;
                case 12:
                    return OfficeVersion.Office2007;
                case 14:
                    return OfficeVersion.Office2010;
                case 15:
                    return OfficeVersion.Office2013;
                default:
                    if (info.Version.Major > 15)
                        return OfficeVersion.LaterVersion;
                    else
                        return OfficeVersion.NotInstalled;
            }
        }






        /// <summary>
        /// Initialize office products info.
        /// </summary>
        /// <returns></returns>
        private static ApplicationInfo[] InitializeOfficeProducts()
        {
            // Enum.GetValues returns members sorted by value, so list positions match enum values
            // only while those values run 0, 1, 2 without gaps.
            Array appTypes = Enum.GetValues(typeof(OfficeAppType));

            List<ApplicationInfo> officeApps = new List<ApplicationInfo>(appTypes.Length);

            foreach (OfficeAppType appType in appTypes)
            {
                officeApps.Add(new ApplicationInfo()
                {
                    Name = appProperties[(int)appType].Name,
                    Identifier = appProperties[(int)appType].Identifier,
                    DefaultProgId = appProperties[(int)appType].DocumentProgId,
                    ExecutableName = appProperties[(int)appType].ExecutableName
                });
            }

            return officeApps.ToArray();
        } //End InitializeOfficeProducts()

        /// <summary>
        /// Gets the information about Microsoft Office products and sets all necessary information.
        /// </summary>
        /// <returns>Array of ApplicationInfo for MS Office products (numbered by OfficeAppType enumeration members)</returns>
        private static ApplicationInfo[] GetOfficeProductInfo()
        {
            ApplicationInfo[] officeProducts = InitializeOfficeProducts();

            // Each entry is filled in place, and entries whose executable is not found keep null
            // Location and Version.
            foreach (ApplicationInfo info in officeProducts)
                SetProductInformation(info);

            return officeProducts;
        } //End GetOfficeProductInfo()

        /// <summary>
        /// Sets the detailed info about Microsoft Office product
        /// </summary>
        /// <param name="info">Structure containing specific product's data</param>
        private static void SetProductInformation(ApplicationInfo info)
        {
            // The location comes from the executable associated with the document ProgID, not from
            // a fixed install path.
            info.Location = GetExecutableLocation(info.DefaultProgId);

            if (!String.IsNullOrEmpty(info.Location))
            {
                FileVersionInfo fi = FileVersionInfo.GetVersionInfo(info.Location);
                // Version(string) throws if FileVersion is null or not in a parsable form, and
                // that exception escapes the static initializer.
                info.Version = new Version(fi.FileVersion);
                info.Is64Bit = IsExecutable64Bit(info.Location);
            }
        } //End SetProductInformation()


        /// <summary>
        /// Uses the AssocQueryString WinApi method for determine the path to the executable file registered for a progId
        /// </summary>
        /// <param name="progId">prog id registered for a programm (for eg. Excel.Sheet)</param>
        /// <returns>path to the executable file or null if the progId is null or address not found.</returns>
        private static String GetExecutableLocation(String progId)
        {
            uint requestedLength = 0;

            if (!String.IsNullOrEmpty(progId))
            {
                // With a null buffer the call only reports the needed length in characters,
                // including the terminator, and returns S_FALSE (1). Any other result leaves the
                // location null.
                if (NativeMethods.AssocQueryString(0, AssociationString.Executable, progId, null, null, ref requestedLength) == 1 && requestedLength > 0)
                {
                    StringBuilder exePath = new StringBuilder((int)requestedLength);
                    // Second call fills the buffer sized by the first call.
                    NativeMethods.AssocQueryString(0, AssociationString.Executable, progId, null, exePath, ref requestedLength);

                    return exePath.ToString();
                }
            }

            return null;
        } //End GetExecutableLocation()

        /// <summary>
        /// Checks if the executable is 64 bit
        /// </summary>
        /// <param name="filePath">path to the executable</param>
        /// <returns></returns>
        private static Boolean IsExecutable64Bit(String filePath)
        {
            IMAGE_DOS_HEADER dosHeader;

            Byte[] headerBytes = new Byte[4096];


            using (FileStream stream = File.OpenRead(filePath))
            {
                stream.Read(headerBytes, 0, 4096);
                stream.Flush();
            }


            // The buffer is copied to unmanaged memory so PtrToStructure can map it onto the
            // sequential header layout. The memory is freed in finally even if marshalling throws.
            IntPtr unmanagedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IMAGE_DOS_HEADER)));
            try
            {
                Marshal.Copy(headerBytes, 0, unmanagedPointer, Marshal.SizeOf(typeof(IMAGE_DOS_HEADER)));
                dosHeader = (IMAGE_DOS_HEADER)Marshal.PtrToStructure(unmanagedPointer, typeof(IMAGE_DOS_HEADER));
            }
            finally
            {
                Marshal.FreeHGlobal(unmanagedPointer);
            }

            TargetPlatform platform = TargetPlatform.Unknown;

            unmanagedPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IMAGE_NT_HEADERS32)));

            try
            {
                // e_lfanew is the file offset of the NT headers. It is used directly as an index
                // into the 4096-byte buffer.
                Marshal.Copy(headerBytes, dosHeader.e_lfanew, unmanagedPointer, Marshal.SizeOf(typeof(IMAGE_NT_HEADERS32)));
                // FileHeader.Machine sits at the same offset in 32-bit and 64-bit images, so the
                // 32-bit layout is enough to read it.
                IMAGE_NT_HEADERS32 header = (IMAGE_NT_HEADERS32)Marshal.PtrToStructure(unmanagedPointer, typeof(IMAGE_NT_HEADERS32));
                platform = (TargetPlatform)header.FileHeader.Machine;
            }
            finally
            {
                Marshal.FreeHGlobal(unmanagedPointer);
            }


            // Only x64 and Itanium machine types count as 64-bit. Unknown or any other value gives
            // false.
            return platform == TargetPlatform.X64 || platform == TargetPlatform.Itanium;
        } //End IsExecutable64Bit()
    } //End class OfficeHelper
} //End namespace CalvaRo

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CalvaRo
{
    /// <summary>
    /// Defines the IMAGE_FILE_HEADER structure, which represents the COFF file header of a portable executable (PE) file.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Matching native interface.")]
    [StructLayout(LayoutKind.Sequential)]
    internal struct IMAGE_FILE_HEADER
    {
        /// <summary>
        /// The machine type the file targets (see TargetPlatform).
        /// </summary>
        public ushort Machine;

        public ushort NumberOfSections;

        public uint TimeDateStamp;

        public uint PointerToSymbolTable;

        public uint NumberOfSymbols;

        public ushort SizeOfOptionalHeader;

        public ushort Characteristics;
    }
}

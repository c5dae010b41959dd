using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CalvaRo
{
    /// <summary>
    /// Represents the NT PE Header
    /// Defines the IMAGE_NT_HEADERS32 structure, which represents the NT header of x86 portable executable (PE) files.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Matching native interface.")]
    [StructLayout(LayoutKind.Sequential)]
    internal struct IMAGE_NT_HEADERS32
    {
        /// <summary>
        /// Signature of the executable.
        /// </summary>
        public uint Signature;

        /// <summary>
        /// File header of the executable.
        /// </summary>
        public IMAGE_FILE_HEADER FileHeader;

        /// <summary>
        /// Optional header of the executable.
        /// </summary>
        public IMAGE_OPTIONAL_HEADER32 OptionalHeader;
    }
}

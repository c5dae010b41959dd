using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CalvaRo
{
    /// <summary>
    /// Defines the IMAGE_DOS_HEADER structure, which represents the DOS header of an executable file. 
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Matching native interface.")]
    [StructLayout(LayoutKind.Explicit)]
    internal struct IMAGE_DOS_HEADER
    {
        /// <summary>
        /// Gets the location new exe header.
        /// </summary>
        [FieldOffset(60)]
        public int e_lfanew;
    }
}

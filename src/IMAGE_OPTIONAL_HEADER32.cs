using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CalvaRo
{
    /// <summary>
    /// Represents the optional header format.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Matching native interface.")]
    [StructLayout(LayoutKind.Explicit)]
    internal struct IMAGE_OPTIONAL_HEADER32
    {
        /// <summary>
        /// The state of the file.
        /// </summary>
        [FieldOffset(0)]
        public ushort Magic;

        /// <summary>
        /// Represents the data directory of an executable.
        /// </summary>
        [FieldOffset(208)]
        public IMAGE_DATA_DIRECTORY DataDirectory;
    }
}

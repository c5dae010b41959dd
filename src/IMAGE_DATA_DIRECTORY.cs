using System.Diagnostics.CodeAnalysis;

namespace CalvaRo
{
    /// <summary>
    /// Represents is the directory format.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Matching native interface.")]
    internal struct IMAGE_DATA_DIRECTORY
    {
        /// <summary>
        /// Gets the relative virtual addresses.
        /// </summary>
        public uint VirtualAddress;

        /// <summary>
        /// Gets the size of the directory.
        /// </summary>
        public uint Size;
    }
}

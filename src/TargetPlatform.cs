namespace CalvaRo
{
    /// <summary>
    /// Defines the TargetPlatform enumeration, which is used to get the file machine platform for the native dependency of
    /// the file.
    /// </summary>
    public enum TargetPlatform
    {
        /// <summary>
        /// Unknown machine architecture.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Indicates that the dependent file is 32-bit architecture
        /// </summary>
        X86 = 332,

        /// <summary>
        /// Indicates that the dependent file was for the Itanimum architecture
        /// </summary>
        Itanium = 512,

        /// <summary>
        /// Indicates that the dependent file targets 64-bit architecture
        /// </summary>
        X64 = 34404,
    }
}

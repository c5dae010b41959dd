namespace CalvaRo
{
    /// <summary>
    /// Specify the office app type.
    /// </summary>
    public enum OfficeAppType
    {
        /// <summary>
        /// The Excel app type.
        /// </summary>
        Excel,

        /// <summary>
        /// The Word app type.
        /// </summary>
        Word,

        /// <summary>
        /// The powerpoint app type.
        /// </summary>
        PowerPoint
    }
}

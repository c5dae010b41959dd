namespace CalvaRo
{
    /// <summary>
    /// Specifies the version of Microsoft Office.
    /// </summary>
    public enum OfficeVersion
    {
        /// <summary>
        /// None
        /// </summary>
        NotInstalled,

        /// <summary>
        /// Microsoft Office 2003
        /// </summary>
        Office2003,

        /// <summary>
        /// Microsoft Office 2007
        /// </summary>
        Office2007,

        /// <summary>
        /// Microsoft Office 2010
        /// </summary>
        Office2010,

        /// <summary>
        /// Microsoft Office 2013
        /// </summary>
        Office2013,

        /// <summary>
        /// Higher version of Office than supported.
        /// </summary>
        LaterVersion
    }
}

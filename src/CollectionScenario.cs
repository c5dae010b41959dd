namespace CalvaRo
{
    /// <summary>
    /// Defines the collection scenario
    /// </summary>
    public enum CollectionScenario
    {
        /// <summary>
        /// Not Applicable
        /// </summary>
        None = 0,

        /// <summary>
        /// Installation of Office.
        /// </summary>
        Installation = 1,
        
        /// <summary>
        /// File Open/Export/Print issue scenario
        /// </summary>
        FileIssue = 2,

        /// <summary>
        /// Other
        /// </summary>
        Other = 3,
    }
}

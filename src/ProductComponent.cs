namespace CalvaRo
{
    /// <summary>
    /// Specifies the components of the application.
    /// </summary>
    public enum ProductComponent
    {
        /// <summary>
        /// The reporting component of Microsoft Excel.
        /// </summary>
        ReportingExcel,

        /// <summary>
        /// The reporting component of Microsoft Word.
        /// </summary>
        ReportingWord,

        /// <summary>
        /// The reporting component of Microsoft PowerPoint.
        /// </summary>
        ReportingPowerPoint,

        /// <summary>
        /// The planning component of Microsoft Excel.
        /// </summary>
        PlanningExcel,
    }
}

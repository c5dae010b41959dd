namespace CalvaRo
{
    /// <summary>
    /// Defines the AssociationString enumeration, which is used to get the association information from a file such as a *.doc to Word.10%
    /// </summary>
    public enum AssociationString
    {
        /// <summary>
        /// If association is a command such as Shell32.dll,20 (actual Word association)
        /// </summary>
        Command = 1,

        /// <summary>
        /// If association is an executable such as Microsoft.Office.Outlook.Migration.ForExchange.exe or wordmail.dll
        /// </summary>
        Executable = 2
    }
}

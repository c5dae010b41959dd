/*
 * Names the numeric load-behavior codes of an Office add-in, so a raw integer can be read as a
 * named state.
 */
namespace CalvaRo
{
    /// <summary>
    /// Defines the Add-in class load behavior.
    /// <see href="https://learn.microsoft.com/en-us/dotnet/api/microsoft.office.tools.office.loadbehavior?view=vsto-2017"/>
    /// </summary>
    public enum AddInLoadBehavior
    {
        Unloaded = 0,
        ManualLoadUnloadedAfterFirstLoad = 1,
        ManualLoadAutomaticStartupAfterFirstLoad = 2,
        AutomaticLoadAtStartup = 3,
        /// <summary>
        /// Values jump from 3 to 8, so casting other integers gives unnamed members.
        /// </summary>
        ManualLoadLoadOnDemandAfterFirstLoad = 8,
        LoadOnDemand = 9,
        AutomaticLoadLoadOnDemandAfterFirstLoad = 16
    }
}

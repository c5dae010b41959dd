namespace WUApiLib {
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Windows Update Agent's session, created through COM from its CLSID.
    /// </summary>
    [ComImport, Guid("4CB43D7F-7EEE-4906-8698-60DA1C38F2FE"), ClassInterface(ClassInterfaceType.None)]
    public class UpdateSessionClass {
    }
}

/*
 * Declares only the Excel automation members the program calls: Application gives its AddIns
 * collection, which enumerates AddIn objects with a readable Title and a settable Installed flag,
 * and Quit closes Excel. TypeIdentifier marks these as embedded interop types that are matched to
 * Excel's own types by Guid.
 */
namespace Microsoft.Office.Interop.Excel {
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// InterfaceType 2 makes each call a late-bound IDispatch call by DispId, so only the DispIds,
    /// not the member order, must match Excel.
    /// </summary>
    [ComImport, TypeIdentifier, DefaultMember("_Default"), Guid("00020858-0000-0000-C000-000000000046"), InterfaceType((short) 2)]
    public interface AddIns : IEnumerable {
        /// <summary>
        /// DispId -4 is the standard enumerator member, and the custom marshaler wraps Excel's
        /// enumerator so foreach works.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport, TypeIdentifier, Guid("00020857-0000-0000-C000-000000000046"), InterfaceType((short) 2)]
    public interface AddIn {
        [DispId(550)]
        bool Installed { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(550)] get; [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(550)] set; }
        [DispId(199)]
        string Title { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(199)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport, TypeIdentifier, Guid("000208D5-0000-0000-C000-000000000046"), InterfaceType((short) 2)]
    public interface Application {
        [DispId(0x225)]
        AddIns AddIns { [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x225)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0x12e)]
        void Quit();
    }
}

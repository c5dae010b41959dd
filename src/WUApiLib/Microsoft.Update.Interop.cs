/*
 * Declares the part of the Windows Update Agent COM API needed to read update history: a new
 * UpdateSession creates an IUpdateSearcher, whose QueryHistory returns an enumerable collection of
 * history entries. IUpdateHistoryEntry declares no members here, so an entry's operation, date and
 * title are read through IUpdateHistoryEntry2.
 */
namespace WUApiLib {
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Only 1 and 2 are named, so any other operation code casts to an unnamed value.
    /// </summary>
    [TypeIdentifier("b596cc9f-56e5-419e-a622-e01bb457431e", "WUApiLib.tagUpdateOperation")]
    public enum tagUpdateOperation {
        uoInstallation = 1,
        uoUninstallation = 2
    }

    [ComImport, TypeIdentifier, Guid("BE56A644-AF0E-4E0E-A311-C1D8E695CBFF")]
    public interface IUpdateHistoryEntry {
    }

    [ComImport, TypeIdentifier, Guid("C2BFB780-4539-4132-AB8C-0A8772013AB6")]
    public interface IUpdateHistoryEntry2 : IUpdateHistoryEntry {
        [DispId(0x60020001)]
        tagUpdateOperation Operation { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0x60020001)] get; }
        [DispId(0x60020004)]
        DateTime Date { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0x60020004)] get; }
        [DispId(0x60020006)]
        string Title { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0x60020006)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport, TypeIdentifier, Guid("A7F04F3C-A290-435B-AADF-A116C3357A5C"), DefaultMember("Item")]
    public interface IUpdateHistoryEntryCollection : IEnumerable {
        /// <summary>
        /// DispId -4 marks the enumerator member, and the custom marshaler adapts it to IEnumerator
        /// so foreach works; items come back as object and need a cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport, TypeIdentifier, Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA")]
    public interface IUpdateSearcher {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000B)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IUpdateHistoryEntryCollection QueryHistory([In] int startIndex, [In] int Count);
        [DispId(0x6002000D)]
        bool Online { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000D)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6002000D)] [param: In] set; }
    }

    /// <summary>
    /// Unlike the other interfaces here, this one is dispatch-only (InterfaceType 2), so its call
    /// goes through IDispatch by DispId.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("816858A4-260D-4260-933A-2585F1ABC76B"), InterfaceType((short) 2)]
    public interface IUpdateSession {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60020004)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IUpdateSearcher CreateUpdateSearcher();
    }

    /// <summary>
    /// CoClass lets code write new UpdateSession(), which creates an UpdateSessionClass instance;
    /// its Guid is the same as IUpdateSession's.
    /// </summary>
    [ComImport, Guid("816858A4-260D-4260-933A-2585F1ABC76B"), CoClass(typeof(UpdateSessionClass))]
    public interface UpdateSession : IUpdateSession {
    }
}

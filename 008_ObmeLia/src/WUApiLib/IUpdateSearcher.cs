namespace WUApiLib;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
///  Agent for searching updates.
/// </summary>
[TypeIdentifier]
[Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA")]
[ComImport]
public interface IUpdateSearcher {
    /// <summary>
    /// Twelve reserved slots place Search and Online at their COM positions; the count must match
    /// the interface layout.
    /// </summary>
    [SpecialName]
    void _VtblGap1_12();

    /// <summary>
    /// Search the specified criteria.
    /// </summary>
    /// <param name="criteria">A boolean expression that can(should) reference to following fields, combining them by logical operators(such as, and, or, etc).</param>
    /// <returns>The result of the search that matches any given search criteria (if any).</returns>
    [DispId(0x6002000c)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    ISearchResult Search([In][MarshalAs(UnmanagedType.BStr)] string criteria);

    /// <summary>
    /// Gets a boolean value indicating whether the searcher is supposed to talk to the Windows Update service on the Internet.
    /// </summary>
    [DispId(0x6002000d)]
    bool Online { [DispId(0x6002000d), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x6002000d), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }
}

namespace WUApiLib;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Identifies an update.
/// </summary>
[Guid("46297823-9940-4C09-AED9-CD3EA6D05968")]
[ComImport]
[TypeIdentifier]
public interface IUpdateIdentity {
    /// <summary>
    /// Holds the first slot after the IDispatch methods, so UpdateID binds to the right vtable
    /// entry.
    /// </summary>
    [SpecialName]
    void _VtblGap1_1();

    /// <summary>
    /// Returns the unique identifier of the update.
    /// </summary>
    [DispId(0x60020003)]
    string UpdateID { [DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
}

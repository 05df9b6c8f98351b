namespace WUApiLib;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
///  Summarizes the result of installing a single update.
/// </summary>
[Guid("D940F0F8-3CBB-4FD0-993F-471E7F2328AD")]
[ComImport]
[TypeIdentifier]
public interface IUpdateInstallationResult {
    /// <summary>
    /// Reserves one slot before RebootRequired; ResultCode follows directly and depends on this
    /// order.
    /// </summary>
    [SpecialName]
    void _VtblGap1_1();

    /// <summary>
    /// Returns value indicating whether the reboot is required onced the update is installed.
    /// </summary>
    [DispId(0x60020002)]
    bool RebootRequired { [DispId(0x60020002), MethodImpl(MethodImplOptions.InternalCall)] get; }

    /// <summary>
    /// Gets operational result code.
    /// </summary>
    [DispId(0x60020003)]
    OperationResultCode ResultCode { [DispId(0x60020003), MethodImpl(MethodImplOptions.InternalCall)] get; }
}

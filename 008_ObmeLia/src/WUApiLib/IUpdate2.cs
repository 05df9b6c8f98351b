namespace WUApiLib;

using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 108
/// <summary>
///  Interface representing an update object.
/// </summary>
[Guid("144FE9B0-D23D-4A8B-8634-FB4457533B7A")]
[ComImport]
[TypeIdentifier]
[DefaultMember("Title")]
public interface IUpdate2 : IUpdate {
    /// <summary>
    /// Name of the update.
    /// </summary>
    [DispId(0)]
    new string Title { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    /// <summary>
    /// The gap method stands in for eight vtable slots between Title and EulaAccepted, so later
    /// members land on the right COM slots; removing or resizing it shifts every call below.
    /// </summary>
    [SpecialName]
    void _VtblGap1_8();

    /// <summary>
    /// Returns if the EULA has been accepted.
    /// </summary>
    [DispId(0x60020009)]
    bool EulaAccepted { [DispId(0x60020009), MethodImpl(MethodImplOptions.InternalCall)] get; }

    /// <summary>
    /// Reserves two slots so Identity keeps its position in the vtable.
    /// </summary>
    [SpecialName]
    void _VtblGap2_2();

    /// <summary>
    /// Returns the update identity object.
    /// </summary>
    [DispId(0x6002000c)]
    IUpdateIdentity Identity { [DispId(0x6002000c), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Reserves one slot ahead of InstallationBehavior; the name's trailing number is the slot
    /// count.
    /// </summary>
    [SpecialName]
    void _VtblGap3_1();

    /// <summary>
    /// Returns the installation behavior for the update.
    /// </summary>
    [DispId(0x6002000e)]
    IInstallationBehavior InstallationBehavior { [DispId(0x6002000e), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Reserves one slot so IsDownloaded, IsHidden and IsInstalled stay in consecutive slots.
    /// </summary>
    [SpecialName]
    void _VtblGap4_1();

    /// <summary>
    /// Returns if the update is downloaded.
    /// </summary>
    [DispId(0x60020010)]
    bool IsDownloaded { [DispId(0x60020010), MethodImpl(MethodImplOptions.InternalCall)] get; }

    /// <summary>
    /// Gets the value indicating whether the update is hidden.
    /// </summary>
    [DispId(0x60020011)]
    bool IsHidden { [DispId(0x60020011), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(0x60020011), MethodImpl(MethodImplOptions.InternalCall)] [param: In] set; }

    /// <summary>
    /// Gets the value indicating whether the update is installed.
    /// </summary>
    [DispId(0x60020012)]
    bool IsInstalled { [DispId(0x60020012), MethodImpl(MethodImplOptions.InternalCall)] get; }

    /// <summary>
    /// Seven reserved slots; MsrcSeverity depends on this exact count.
    /// </summary>
    [SpecialName]
    void _VtblGap5_7();

    /// <summary>
    /// Gets the severity for the update.
    /// </summary>
    [DispId(0x6002001a)]
    string MsrcSeverity { [DispId(0x6002001a), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    /// <summary>
    /// Seven more reserved slots before Type; members added here must replace slots, not be
    /// inserted.
    /// </summary>
    [SpecialName]
    void _VtblGap6_7();

    /// <summary>
    /// Returns the update type.
    /// </summary>
    [DispId(0x60020023)]
    UpdateType Type { [DispId(0x60020023), MethodImpl(MethodImplOptions.InternalCall)] get; }
}
#pragma warning restore 108

namespace WUApiLib;

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Agent that installs updates and returns the installation results.
/// </summary>
[Guid("7B929C68-CCDC-4226-96B1-8724600B54C2")]
[ComImport]
[TypeIdentifier]
public interface IUpdateInstaller {
    /// <summary>
    /// Eight reserved slots precede Updates. Declaring a hidden member without shrinking the gap
    /// would misalign every later call.
    /// </summary>
    [SpecialName]
    void _VtblGap1_8();

    /// <summary>
    /// Collection of updates that are able to get installed.
    /// </summary>
    [DispId(0x60020005)]
    UpdateCollection Updates { [DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

    /// <summary>
    /// Four slots separate the Updates accessors from Install, so Install resolves to its own slot.
    /// </summary>
    [SpecialName]
    void _VtblGap2_4();

    /// <summary>
    /// Installs the updates to the machine.
    ///  Synchronous method.
    /// </summary>
    /// <returns>TThe installation result for all of the installed updates, including updates that failed during the installation.</returns>
    [DispId(0x6002000a)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IInstallationResult Install();
}

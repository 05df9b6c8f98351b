namespace WUApiLib;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// A session with the Windows Update Agent; `new UpdateSession()` creates the COM object.
/// </summary>
[ComImport]
[Guid("816858A4-260D-4260-933A-2585F1ABC76B")]
[CoClass(typeof(UpdateSessionClass))]
public interface UpdateSession : IUpdateSession
{
}

[ComImport]
[Guid("4CB43D7F-7EEE-4906-8698-60DA1C38F2FE")]
[ClassInterface(ClassInterfaceType.None)]
public class UpdateSessionClass
{
}

[ComImport]
[Guid("816858A4-260D-4260-933A-2585F1ABC76B")]
public interface IUpdateSession
{
    /// <summary>
    /// ClientApplicationID (get, set), ReadOnly and WebProxy (get, set) come first.
    /// </summary>
    [SpecialName]
    void _VtblGap1_5();

    [DispId(0x60020004)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IUpdateSearcher CreateUpdateSearcher();

    [DispId(0x60020005)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IUpdateDownloader CreateUpdateDownloader();

    [DispId(0x60020006)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IUpdateInstaller CreateUpdateInstaller();
}

/// <summary>
/// Downloads updates to the machine.
/// </summary>
[ComImport]
[Guid("68F1C6F9-7ECC-4666-A464-247FE12496C3")]
public interface IUpdateDownloader
{
    /// <summary>
    /// ClientApplicationID, IsForced and Priority, each with a get and a set.
    /// </summary>
    [SpecialName]
    void _VtblGap1_6();

    [DispId(0x60020004)]
    UpdateCollection Updates { [DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(0x60020004), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Interface)] set; }

    /// <summary>
    /// BeginDownload.
    /// </summary>
    [SpecialName]
    void _VtblGap2_1();

    /// <summary>
    /// Synchronous; returns the IDownloadResult, which nothing here reads.
    /// </summary>
    [DispId(0x60020006)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    object Download();
}

/// <summary>
/// An ordered list of updates.
/// </summary>
[ComImport]
[Guid("07F7438C-7709-4CA5-B518-91279288134E")]
public interface UpdateCollection
{
    [DispId(0)]
    IUpdate this[int index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// The Item setter and _NewEnum.
    /// </summary>
    [SpecialName]
    void _VtblGap1_2();

    [DispId(0x60020001)]
    int Count { [DispId(0x60020001), MethodImpl(MethodImplOptions.InternalCall)] get; }
}

/// <summary>
/// The result of an installation; nothing here reads its members.
/// </summary>
[ComImport]
[Guid("A43C56D6-7451-48D4-AF96-B6CD2D0D9B7A")]
public interface IInstallationResult
{
}

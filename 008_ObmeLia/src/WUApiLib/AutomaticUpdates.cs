namespace WUApiLib;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// The Automatic Updates service; `new AutomaticUpdates()` creates the COM object.
/// </summary>
[ComImport]
[Guid("673425BF-C082-4C7C-BDFD-569464B8E0CE")]
[CoClass(typeof(AutomaticUpdatesClass))]
public interface AutomaticUpdates : IAutomaticUpdates
{
}

/// <summary>
/// Has no members, so instances are reached only through the AutomaticUpdates interface.
/// </summary>
[ComImport]
[Guid("BFE18E9C-6D87-4450-B37C-E02F0B373803")]
[ClassInterface(ClassInterfaceType.None)]
public class AutomaticUpdatesClass
{
}

/// <summary>
/// Member order must match the COM vtable exactly. Removing or reordering a member makes calls land
/// on the wrong method.
/// </summary>
[ComImport]
[Guid("673425BF-C082-4C7C-BDFD-569464B8E0CE")]
public interface IAutomaticUpdates
{
    /// <summary>
    /// DetectNow, Pause, Resume and ShowSettingsDialog.
    /// </summary>
    [SpecialName]
    void _VtblGap1_4();

    /// <summary>
    /// This getter must stay in the vtable slot right after the four reserved ones.
    /// </summary>
    [DispId(0x60020005)]
    IAutomaticUpdatesSettings Settings { [DispId(0x60020005), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(0x60020006)]
    bool ServiceEnabled { [DispId(0x60020006), MethodImpl(MethodImplOptions.InternalCall)] get; }
}

[ComImport]
[Guid("2EE48F22-AF3C-405F-8970-F71BE12EE9A2")]
public interface IAutomaticUpdatesSettings
{
    [DispId(0x60020001)]
    AutomaticUpdatesNotificationLevel NotificationLevel { [DispId(0x60020001), MethodImpl(MethodImplOptions.InternalCall)] get; }
}

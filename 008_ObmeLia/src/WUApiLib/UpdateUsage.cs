/*
 * Declares selected Windows Update Agent COM types: automatic update notification levels, whether
 * an installation can ask for user input, and a search result's result code and update collection.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WUApiLib
{
    [TypeIdentifier("b596cc9f-56e5-419e-a622-e01bb457431e", "WUApiLib.AutomaticUpdatesNotificationLevel")]
    public enum AutomaticUpdatesNotificationLevel
    {
        aunlNotConfigured = 0,
        aunlDisabled = 1,
        aunlNotifyBeforeDownload = 2,
        aunlNotifyBeforeInstallation = 3,
        aunlScheduledInstallation = 4,
    }

    [ComImport()]
    [Guid("D9A59339-E245-4DBD-9686-4D5763E39624")]
    [TypeIdentifier]
    public interface IInstallationBehavior
    {
        [DispId(1610743809)]
        bool CanRequestUserInput { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743809)] get; }
    }

    [ComImport()]
    [Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C")]
    [TypeIdentifier]
    public interface ISearchResult
    {
        [DispId(1610743809)]
        OperationResultCode ResultCode { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743809)] get; }

        /// <summary>
        /// Fills the vtable slot of one skipped member, so Updates binds to the correct COM slot;
        /// removing it shifts every later member.
        /// </summary>
        [SpecialName]
        void _VtblGap1_1();

        [DispId(1610743811)]
        UpdateCollection Updates { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743811)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}

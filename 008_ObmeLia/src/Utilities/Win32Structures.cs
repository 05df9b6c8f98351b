using System;
using System.Runtime.InteropServices;

namespace ObmeLia.Utilities
{
    /// <summary>
    /// Filled by RtlGetVersion. OSVersionInfoSize must be set to the marshalled size first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OSVERSIONINFOEXW
    {
        public int OSVersionInfoSize;
        public int MajorVersion;
        public int MinorVersion;
        public int BuildNumber;
        public int PlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string CSDVersion;
        public ushort ServicePackMajor;
        public ushort ServicePackMinor;
        public SuiteMask SuiteMask;
        public ProductType ProductType;
        public byte Reserved;
    }

    /// <summary>
    /// A class, so that it can be filled through Marshal.PtrToStructure(IntPtr, object).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SERVICE_STATUS_PROCESS
    {
        public uint dwServiceType;
        public uint dwCurrentState;
        public uint dwControlsAccepted;
        public uint dwWin32ExitCode;
        public uint dwServiceSpecificExitCode;
        public uint dwCheckPoint;
        public uint dwWaitHint;
        public uint dwProcessId;
        public uint dwServiceFlags;
    }

    /// <summary>
    /// A class for the same reason as SERVICE_STATUS_PROCESS. The strings point into the buffer
    /// that QueryServiceConfig filled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class QUERY_SERVICE_CONFIG
    {
        public uint dwServiceType;
        public uint dwStartType;
        public uint dwErrorControl;
        public string lpBinaryPathName;
        public string lpLoadOrderGroup;
        public uint dwTagId;
        public string lpDependencies;
        public string lpServiceStartName;
        public string lpDisplayName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CATALOG_INFO
    {
        public uint cbStruct;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string wszCatalogFile;
    }

    /// <summary>
    /// The account type LookupAccountName reports; values match SID_NAME_USE.
    /// </summary>
    public enum SidNameUse
    {
        User = 1,
        Group,
        Domain,
        Alias,
        WellKnownGroup,
        DeletedAccount,
        Invalid,
        Unknown,
        Computer,
        Label,
        LogonSession
    }

    /// <summary>
    /// USER_MODALS_INFO_0, returned by NetUserModalsGet at level 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct USER_MODALS_INFO_0
    {
        public uint min_passwd_len;
        public uint max_passwd_age;
        public uint min_passwd_age;
        public uint force_logoff;
        public uint password_hist_len;
    }

    /// <summary>
    /// USER_INFO_1, returned by NetUserGetInfo at level 1. password_age is in seconds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct USER_INFO_1
    {
        public string name;
        public string password;
        public int password_age;
        public uint priv;
        public string home_dir;
        public string comment;
        public uint flags;
        public string script_path;
    }

    public static class Win32Constants
    {
        public const uint SERVICE_QUERY_CONFIG = ScManagerAccessRights.SERVICE_QUERY_CONFIG;
        public const uint SERVICE_QUERY_STATUS = ScManagerAccessRights.SERVICE_QUERY_STATUS;

        /// <summary>
        /// The info level of QueryServiceStatusEx that returns a SERVICE_STATUS_PROCESS.
        /// </summary>
        public const int SC_STATUS_PROCESS_INFO = 0;

        public const int ERROR_INSUFFICIENT_BUFFER = Win32Errors.ERROR_INSUFFICIENT_BUFFER;

        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// The firewall service's change counters (key path plus value name), matched by the
        /// desktop app's firewall registry watcher.
        /// </summary>
        public const string WindowsFirewallProfileChangedEvent = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Epoch2\Epoch2";
        public const string PrivateInstanceNotificationProcessFirewall = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Epoch\Epoch";
    }
}

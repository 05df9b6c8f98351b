/*
 * Declares Terminal Services and access token records for native calls: session information
 * classes, session connection states, a session list entry, and the token user record holding a
 * SID pointer and attributes.
 */
using System;
using System.Runtime.InteropServices;

namespace ObmeLia.Utilities;

public enum WTS_INFO_CLASS
{
    /// <summary>
    /// Members take implicit values from 0 in order, so reordering or inserting any breaks the
    /// mapping to native codes.
    /// </summary>
    WTSInitialProgram,
    WTSApplicationName,
    WTSWorkingDirectory,
    WTSOEMId,
    WTSSessionId,
    WTSUserName,
    WTSWinStationName,
    WTSDomainName,
    WTSConnectState,
    WTSClientBuildNumber,
    WTSClientName,
    WTSClientDirectory,
    WTSClientProductId,
    WTSClientHardwareId,
    WTSClientAddress,
    WTSClientDisplay,
    WTSClientProtocolType,
    WTSIdleTime,
    WTSLogonTime,
    WTSIncomingBytes,
    WTSOutgoingBytes,
    WTSIncomingFrames,
    WTSOutgoingFrames,
    WTSClientInfo,
    WTSSessionInfo,
    WTSSessionInfoEx,
    WTSConfigInfo,
    WTSValidationInfo,
    WTSSessionAddressV4,
    WTSIsRemoteSession,
    WTSSessionActivityId,
    WTSCapabilityCheck
}

public enum WTS_CONNECTSTATE_CLASS
{
    /// <summary>
    /// Also numbered implicitly from 0, so WTSActive is the default.
    /// </summary>
    WTSActive,
    WTSConnected,
    WTSConnectQuery,
    WTSShadow,
    WTSDisconnected,
    WTSIdle,
    WTSListen,
    WTSReset,
    WTSDown,
    WTSInit,
}

public struct WTS_SESSION_INFO
{
    public Int32 SessionID;

    /// <summary>
    /// Marshalled as an ANSI string pointer, so this entry pairs with the ANSI session enumeration
    /// call.
    /// </summary>
    [MarshalAs(UnmanagedType.LPStr)]
    public String pWinStationName;

    public WTS_CONNECTSTATE_CLASS State;
}

public enum TokenInformationClass
{
    TokenUser = 1,
    TokenGroups
}

[StructLayout(LayoutKind.Sequential)]
public struct TOKEN_USER
{
    public SID_AND_ATTRIBUTES User;
}

[StructLayout(LayoutKind.Sequential)]
public struct SID_AND_ATTRIBUTES
{
    public IntPtr Sid;
    public UInt32 Attributes;
};

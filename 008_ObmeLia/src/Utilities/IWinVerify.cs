/*
 * Wraps a trust verification call that takes a window handle, an action GUID and WinTrustData.
 */
using ObmeLia.Enums;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ObmeLia.Utilities
{
    public interface IWinVerify
    {
        FileSignatureCheckResult VerifyTrust(nint handle, Guid guidAction, WinTrustData wtd);
    }
}

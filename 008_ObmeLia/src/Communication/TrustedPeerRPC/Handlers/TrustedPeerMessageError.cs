using System;

namespace ObmeLia.Communication.TrustedPeerRPC.Handlers
{
    public sealed class TrustedPeerMessageError : Exception
    {
        /// <summary>
        /// Intended to represent known errors that occur while handling incoming TrustedPeer messages.
        /// <param name="error">The 'user facing' error message about why the request was not successfully handled</param>
        /// <param name="debugError">The 'system facing' message about why the request was not successfully handled</param>
        /// </summary>
        public TrustedPeerMessageError(string error, string debugError = "")
            : base(error)
        {
            // The debug text goes into Data rather than the message, so handlers can log it while
            // replying with only the user-facing message.
            Data["DebugError"] = debugError;
        }
    }
}

using System.Collections.Generic;

namespace ObmeLia.Communication.TrustedPeerRPC
{
    /// <summary>
    /// A trusted-peer message: a flat map of string fields.
    /// </summary>
    public class TrustedPeerMessage
    {
        /// <summary>
        /// Message field carrying the outcome of a handled request (an error text, or empty/null on success).
        /// </summary>
        public const string ResultFieldName = "result";

        public Dictionary<string, string> Contents { get; set; } = new Dictionary<string, string>();

        public TrustedPeerMessage()
        {
        }

        public TrustedPeerMessage(string result)
        {
            Contents.Add(ResultFieldName, result);
        }
    }
}

/*
 * IRpcResponse contract that returns a DesktopAuthenticatorKey string alongside an ErrorMessage
 * string, both marked as data members.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    internal class DecryptAndRetrieveAuthenticatorKeyResponse : IRpcResponse
    {
        [DataMember]
        public string DesktopAuthenticatorKey { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}

/*
 * IRpcResponse contract whose only serialized member is an ErrorMessage string.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    internal class EncryptAndStoreAuthenticatorKeyResponse : IRpcResponse
    {
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}

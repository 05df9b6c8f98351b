/*
 * IRpcResponse contract that carries a PublicKey string and an ErrorMessage string, both
 * serialized as data members.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    internal class CreateAuthenticatorSigningKeyResponse : IRpcResponse
    {
        [DataMember]
        public string PublicKey { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}

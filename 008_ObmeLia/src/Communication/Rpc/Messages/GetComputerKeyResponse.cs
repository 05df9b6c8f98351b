/*
 * Data contracts for the computer key RPC. The request's akey is not required on the wire, so an
 * absent value arrives as null and is rejected by the handler's emptiness check. The decryption
 * duration is in milliseconds.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class GetComputerKeyRequest
    {
        [DataMember(Name = "akey")]
        public string ApplicationKey { get; set; }
    }

    [DataContract]
    public class GetComputerKeyResponse : IRpcResponse
    {
        [DataMember(Name = "compkey")]
        public string ComputerKey { get; set; }

        [DataMember(Name = "compkey_decryption_duration")]
        public long ComputerKeyDecryptionDuration { get; set; }

        [DataMember(Name = "error_message")]
        public string ErrorMessage { get; set; }
    }
}

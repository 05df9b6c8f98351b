/*
 * Data contracts for the signing RPC. No request member is marked required, so absent fields
 * arrive null and are caught by the handler's emptiness check. In the response, user_signature is
 * null and its duration is 0 when the user key could not be read.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class SignPayloadRequest
    {
        [DataMember(Name = "akey")]
        public string ApplicationKey { get; set; }

        [DataMember(Name = "ukey")]
        public string UserKey { get; set; }

        [DataMember(Name = "payload")]
        public string UnsignedPayloadBase64 { get; set; }
    }

    [DataContract]
    public class SignPayloadResponse : IRpcResponse
    {
        [DataMember(Name = "user_signature")]
        public string UserSignatureBase64 { get; set; }

        [DataMember(Name = "user_signature_duration")]
        public long UserSignatureDuration { get; set; }

        [DataMember(Name = "computer_signature")]
        public string ComputerSignatureBase64 { get; set; }

        [DataMember(Name = "computer_signature_duration")]
        public long ComputerSignatureDuration { get; set; }

        [DataMember(Name = "error_message")]
        public string ErrorMessage { get; set; }
    }
}

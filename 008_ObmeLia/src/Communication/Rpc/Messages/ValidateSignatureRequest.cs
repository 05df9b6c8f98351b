/*
 * Request body for validating a signature: the application and user keys, plus a signature and its
 * signed payload, both as base64 strings, under the short wire names given below.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class ValidateSignatureRequest
    {
        [DataMember(Name = "akey")]
        public string ApplicationKey { get; set; }
        [DataMember(Name = "ukey")]
        public string UserKey { get; set; }
        [DataMember(Name = "signature")]
        public string SignatureBase64 { get; set; }
        [DataMember(Name = "signed_payload")]
        public string SignedPayloadBase64 { get; set; }
    }
}

/*
 * Reply to signature validation: whether the signature is valid, and an error message, under the
 * wire names is_valid and error_message.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class ValidateSignatureResponse : IRpcResponse
    {
        [DataMember(Name = "is_valid")]
        public bool IsValid { get; set; }
        [DataMember(Name = "error_message")]
        public string ErrorMessage { get; set; }
    }
}

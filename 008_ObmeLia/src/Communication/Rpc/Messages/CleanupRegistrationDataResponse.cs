/*
 * Data contracts for the cleanup RPC. The request marks akey and ukey as required during
 * deserialization, and the response reports success plus an error message when the request fails.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class CleanupRegistrationDataRequest
    {
        [DataMember(Name = "akey", IsRequired = true)]
        public string ApplicationKey { get; set; }

        [DataMember(Name = "ukey", IsRequired = true)]
        public string UserKey { get; set; }
    }

    [DataContract]
    public class CleanupRegistrationDataResponse : IRpcResponse
    {
        [DataMember(Name = "did_succeed")]
        public bool DidSucceed { get; set; }

        [DataMember(Name = "error_message")]
        public string ErrorMessage { get; set; }
    }
}

using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    /// <summary>
    /// Names the device (ZtnaDeviceId) and the organisation whose registration data is cleaned up.
    /// </summary>
    [DataContract]
    public class SseCleanupRegistrationDataRequest
    {
        [DataMember]
        public string ZtnaDeviceId { get; set; }

        [DataMember]
        public int OrgId { get; set; }
    }

    [DataContract]
    public class SseCleanupRegistrationDataResponse : IRpcResponse
    {
        [DataMember]
        public bool DidSucceed { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}

using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    /// <summary>
    /// Reply to a stored SessionLogoutData.
    /// </summary>
    [DataContract]
    public class StoreSessionLogoutResponse : IRpcResponse
    {
        /// <summary>
        /// The wire names are snake_case, so renaming the properties leaves the serialized form
        /// unchanged.
        /// </summary>
        [DataMember(Name = "did_succeed")]
        public bool DidSucceed { get; set; }

        [DataMember(Name = "error_message")]
        public string ErrorMessage { get; set; }
    }
}

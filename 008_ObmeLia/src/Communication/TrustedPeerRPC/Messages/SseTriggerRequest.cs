/*
 * Request message whose seven properties are serialized under the DataMember names shown; every
 * member except the async flag is required on the wire.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.TrustedPeerRPC.Messages
{
    [DataContract]
    public class SseTriggerRequest
    {
        /// <summary>
        /// Marking a member IsRequired makes data contract deserialization throw when its key is
        /// absent.
        /// </summary>
        [DataMember(Name = "reportUrl", IsRequired = true)]
        public string ReportUrl { get; internal set; }

        [DataMember(Name = "orgId", IsRequired = true)]
        public string OrgId { get; internal set; }

        [DataMember(Name = "userId", IsRequired = true)]
        public string UserId { get; internal set; }

        [DataMember(Name = "valnovanDeviceId", IsRequired = true)]
        public string ValnovanDeviceId { get; internal set; }

        [DataMember(Name = "ztnaDeviceId", IsRequired = true)]
        public string ZtnaDeviceId { get; internal set; }

        [DataMember(Name = "txid", IsRequired = true)]
        public string TransactionId { get; internal set; }

        /// <summary>
        /// Held as a string, not a bool. The constructor defaults it to "false", but data contract
        /// deserialization does not run constructors, so a payload without "async" leaves it null.
        /// </summary>
        [DataMember(Name = "async", IsRequired = false)]
        public string HandleAsAsync { get; internal set; }

        /// <summary>
        /// Arguments are stored without checks, so null or empty values pass straight into the
        /// properties.
        /// </summary>
        public SseTriggerRequest(string reportUrl, string orgId, string userId, string valnovanDeviceId, string ztnaDeviceId, string transactionId, string handleAsAsync = "false")
        {
            ReportUrl = reportUrl;
            OrgId = orgId;
            UserId = userId;
            ValnovanDeviceId = valnovanDeviceId;
            ZtnaDeviceId = ztnaDeviceId;
            TransactionId = transactionId;
            HandleAsAsync = handleAsAsync;
        }
    }
}

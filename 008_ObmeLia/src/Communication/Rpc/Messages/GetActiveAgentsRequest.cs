using ObmeLia.DataAnnotations;
using System;
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class GetActiveAgentsRequest
    {
        /// <summary>
        /// Optional; when set it must pass PriveLio.
        /// </summary>
        [DataMember]
        [PriveLio]
        public Uri CustomAgentsUrl { get; set; }

        /// <summary>
        /// Travels as a plain string with no format check here.
        /// </summary>
        [DataMember]
        public string CustomAgentsSha256 { get; set; }
    }
}

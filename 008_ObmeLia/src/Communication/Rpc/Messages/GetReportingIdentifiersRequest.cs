/*
 * Carries the application key and the optional user key sent to ask for reporting identifiers. The
 * keys travel under the short wire names akey and ukey rather than their property names.
 */
namespace ObmeLia.Communication.Rpc.Messages
{
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using DataAnnotations;

    [DataContract]
    public class GetReportingIdentifiersRequest
    {
        private string applicationKey;

        private string userKey;

        /// <summary>
        /// ApplicationKey must be present under DataAnnotations validation and must also satisfy
        /// ValidStandardKey.
        /// </summary>
        [ValidStandardKey]
        [DataMember(Name = "akey")]
        [Required]
        public string ApplicationKey
        {
            get
            {
                return this.applicationKey;
            }

            set
            {
                this.applicationKey = value;
            }
        }

        /// <summary>
        /// Required is absent here, so only ValidStandardKey decides whether a request without ukey
        /// is accepted.
        /// </summary>
        [ValidStandardKey]
        [DataMember(Name = "ukey")]
        public string UserKey
        {
            get
            {
                return this.userKey;
            }

            set
            {
                this.userKey = value;
            }
        }
    }
}

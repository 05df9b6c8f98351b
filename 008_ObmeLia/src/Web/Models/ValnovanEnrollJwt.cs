/*
 * Holds the claims of an enrollment JWT payload, filled by DataContractJsonSerializer, which maps
 * each JSON claim name onto a backing field through its DataMember property. The organisation id
 * is not a claim of its own; OrgId derives it on first read from the private Sub claim. PostureUrl
 * is only populated once SetPostureUrl is called, and that call reads OrgId, so the payload must
 * already be deserialized with a usable sub value.
 */
using System;
using System.Runtime.Serialization;

namespace ObmeLia.Web.Models
{
    [DataContract]
    public class ValnovanEnrollJwt
    {
        private int _orgId;
        private string _transactionId;
        private string _sub;
        private int _userId;
        private string _ztnaDeviceId;
        private string _valnovanDeviceId;
        private bool _forceRegistration;
        private string _dhaBaseUrl;
        private Uri _postureUrl;


        [DataMember(Name = "valnovan_enrollment_token", IsRequired = true)]
        public string TransactionId { get => _transactionId; set => _transactionId = value; }
        /// <summary>
        /// Although private, this member is still read and written by DataContractJsonSerializer,
        /// which honours DataMember on non-public members; outside code reaches its value only
        /// through OrgId.
        /// </summary>
        [DataMember(Name = "sub", IsRequired = true)]
        private string Sub
        {
            get => _sub;
            set => _sub = value;
        }

        [DataMember(Name = "oid_user", IsRequired = true)]
        public int UserId { get => _userId; set => _userId = value; }
        [DataMember(Name = "ztna_device_id", IsRequired = true)]
        public string ZtnaDeviceId { get => _ztnaDeviceId; set => _ztnaDeviceId = value; }
        [DataMember(Name = "valnovan_device_id", IsRequired = true)]
        public string ValnovanDeviceId { get => _valnovanDeviceId; set => _valnovanDeviceId = value; }
        [DataMember(Name = "force_dha_registration")]
        public bool ForceRegistration { get => _forceRegistration; set => _forceRegistration = value; }
        [DataMember(Name="dha_base_url", IsRequired = false)]
        public string DhaBaseUrl { get => _dhaBaseUrl; set => _dhaBaseUrl = value; }

        [IgnoreDataMember]
        public int OrgId { 
            get
            {
                // Zero doubles as "not yet computed", so a stored or parsed 0 is never cached and
                // Sub is parsed again on every read.
                if (_orgId == default)
                    _orgId = GetOrgIdFromSub(Sub);
                return _orgId;
            }
            set
            {
                _orgId = value;
            }
        }
        [IgnoreDataMember]
        public Uri PostureUrl { get => _postureUrl;  internal set => _postureUrl = value; }


        public int GetOrgIdFromSub(string sub)
        {
            // For a sub of "a/org/42/x" the parts are [a, org, 42, x], "org" sits at index 1, and
            // index 2 parses to 42.
            string[] parts = sub.Split('/');
            int orgIndex = Array.IndexOf(parts, "org");
            if (orgIndex + 1 < parts.Length)
            {
                return int.Parse(parts[orgIndex + 1]);
            }
            else
            {
                // Reached when "org" is the final segment, leaving no value after it.
                throw new Exception("Unable to calculate org id");
            }
        }

        public void SetPostureUrl()
        {
            // A null or empty dha_base_url claim falls back to the built-in host; either way OrgId
            // is placed in the path.
            if (string.IsNullOrEmpty(DhaBaseUrl))
            {
                PostureUrl = new Uri(
                    String.Format("https://{0}/v1/dha/{1}/registration/complete", "sseposture-dev.example", OrgId)
                );
            }
            else
            {
                PostureUrl = new Uri(
                    String.Format("https://{0}/v1/dha/{1}/registration/complete", DhaBaseUrl, OrgId)
                );
            }
        }
    }
}

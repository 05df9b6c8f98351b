/*
 * Models an authenticator enrollment request as a serializable command. The constructor takes
 * every value, passes the origin nonce to the base class and stores the rest through internal
 * setters, so code outside the assembly can read the values but not change them. DataMember
 * attributes map each property to a short wire key and mark all of them required except the two
 * flags. DataAnnotations attributes declare the constraints that a validator can check later.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using ObmeLia.DataAnnotations;

namespace ObmeLia.Command
{
    /// <summary>
    /// A request command for enrolling with the authenticator for Windows.
    /// </summary>
    [DataContract]
    public class EnrollAuthenticatorCommand : BasePostCommand, IPostCommand
    {
        /// <summary>
        /// The backing fields keep the constructor arguments unchanged, with no trimming or null
        /// checks. A null string or Uri stays null until something evaluates the annotations.
        /// </summary>
        private string username;
        private Guid transactionId;
        private string desktopAuthenticatorKey;
        private string accountKey;
        private string userKey;
        private Uri enrollmentUrl;
        private string requestTraceGroup;
        private string accountName;
        private bool isSilentEnroll;
        private bool biometricsRequired;

        /// <summary>
        /// IgnoreDataMember keeps Type out of the payload. It is a constant that identifies the
        /// command, so it does not need to be sent or read back.
        /// </summary>
        [IgnoreDataMember]
        public CommandType Type
        {
            get { return CommandType.EnrollAuthenticator; }
        }

        /// <summary>
        /// Translates to "uname"
        /// </summary>
        [DataMember(Name = "uname", IsRequired = true)]
        [Required]
        [MaxLength(128)]
        public string Username
        {
            get { return username; }
            internal set { username = value; }
        }

        /// <summary>
        /// Translates to "txid"
        /// </summary>
        [DataMember(Name = "txid", IsRequired = true)]
        [Required]
        public Guid TransactionId
        {
            // Guid is a value type, so Required always sees a value here. A default Guid.Empty
            // counts as present.
            get { return transactionId; }
            internal set { transactionId = value; }
        }

        /// <summary>
        /// Translates to "dakey"
        /// </summary>
        [DataMember(Name = "dakey", IsRequired = true)]
        [Required]
        [ValidStandardKey]
        public string DesktopAuthenticatorKey
        {
            get { return desktopAuthenticatorKey; }
            internal set { desktopAuthenticatorKey = value; }
        }

        /// <summary>
        /// Translates to "akey"
        /// </summary>
        [DataMember(Name = "akey", IsRequired = true)]
        [Required]
        [ValidStandardKey]
        public string AccountKey
        {
            get { return accountKey; }
            internal set { accountKey = value; }
        }

        /// <summary>
        /// Translates to "ukey"
        /// </summary>
        [DataMember(Name = "ukey", IsRequired = true)]
        [Required]
        [ValidStandardKey]
        public string UserKey
        {
            get { return userKey; }
            internal set { userKey = value; }
        }

        /// <summary>
        /// Translates to "enroll_url"
        /// </summary>
        [DataMember(Name = "enroll_url", IsRequired = true)]
        [Required]
        [PriveLio]
        public Uri EnrollmentUrl
        {
            get { return enrollmentUrl; }
            internal set { enrollmentUrl = value; }
        }

        /// <summary>
        /// Translates to "req_trace_group"
        /// </summary>
        [DataMember(Name = "req_trace_group", IsRequired = true)]
        [Required]
        [ValidRequestTraceGroup]
        public string RequestTraceGroup
        {
            // The multi-line accessors behave the same as the one-line ones: they store and return
            // the field with no extra logic.
            get
            {
                return requestTraceGroup;
            }
            internal set
            {
                requestTraceGroup = value;
            }
        }

        /// <summary>
        /// Translates to "account_name"
        /// </summary>
        [DataMember(Name = "account_name", IsRequired = true)]
        [Required]
        [ValidAccountName]
        public string AccountName
        {
            get { return accountName; }
            internal set { accountName = value; }
        }

        /// <summary>
        /// Translates to "is_silent_enroll"
        /// </summary>
        [DataMember(Name = "is_silent_enroll")]
        public bool IsSilentEnroll
        {
            // This flag and BiometricsRequired are not IsRequired. If DataContractSerializer reads
            // a payload without their keys, it skips constructors and leaves both at false.
            get { return isSilentEnroll; }
            internal set { isSilentEnroll = value; }
        }

        /// <summary>
        /// Translates to "biometrics_required"
        /// </summary>
        [DataMember(Name = "biometrics_required")]
        public bool BiometricsRequired
        {
            get { return biometricsRequired; }
            internal set { biometricsRequired = value; }
        }

        /// <summary>
        /// Only originNonce goes to the base class, and this class keeps no copy of it. Every other
        /// argument maps one-to-one onto a property. For example, the username argument is
        /// serialized under "uname" and the transactionId argument under "txid".
        /// </summary>
        public EnrollAuthenticatorCommand(string username, Guid transactionId, string desktopAuthenticatorKey,
            string accountKey, string userKey, Uri enrollmentUrl, string requestTraceGroup, string accountName,
            bool isSilentEnroll, bool biometricsRequired, string originNonce)
            : base(originNonce)
        {
            // The values go through the property setters rather than straight into the fields, but
            // because the setters only store, the result is the same.
            Username = username;
            TransactionId = transactionId;
            DesktopAuthenticatorKey = desktopAuthenticatorKey;
            AccountKey = accountKey;
            UserKey = userKey;
            EnrollmentUrl = enrollmentUrl;
            RequestTraceGroup = requestTraceGroup;
            AccountName = accountName;
            IsSilentEnroll = isSilentEnroll;
            BiometricsRequired = biometricsRequired;
        }

        public void Validate()
        {
        }
    }
}

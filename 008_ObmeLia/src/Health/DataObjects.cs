using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

using ObmeLia.Utilities;

using NLog;

namespace ObmeLia.Health
{
    /**
     *  Contains the measured duration for each health check action. 
     */
    [DataContract]
    public class HealthCheckDurations
    {
        /// <summary>
        /// Machine device name
        /// </summary>
        [DataMember(Name = "device_name")]
        public double DeviceName { get; set; }

        /// <summary>
        /// Hardware device identifier
        /// </summary>
        [DataMember(Name = "device_id")]
        public double DeviceId { get; set; }

        /// <summary>
        /// Machine CPU identifier
        /// </summary>
        [DataMember(Name = "cpu_id")]
        public double CpuId { get; set; }

        /// <summary>
        /// OS version running on Machine
        /// </summary>
        [DataMember(Name = "os_version")]
        public double OsVersion { get; set; }

        /// <summary>
        /// Machine has an admin password
        /// </summary>
        [DataMember(Name = "password")]
        public double Password { get; set; }

        /// <summary>
        /// Biometrics are active and setup on the machine
        /// </summary>
        [DataMember(Name = "biometrics")]
        public double Biometrics { get; set; }

        /// <summary>
        /// Machine has disk encryption enabled
        /// </summary>
        [DataMember(Name = "encryption")]
        public double Encryption { get; set; }

        /// <summary>
        /// Machine has an active firewall
        /// </summary>
        [DataMember(Name = "firewall")]
        public double Firewall { get; set; }

        /// <summary>
        /// Combined poll process duration for scanning the endpoint for security agent such as antivirus or encryption agents.
        /// </summary>
        [DataMember(Name = "security_agents_total")]
        public double SecurityAgentsTotal { get; set; }

        /// <summary>
        /// Time it takes to ensure the machine is locked
        /// </summary>
        [DataMember(Name = "lock_screen")]
        public double LockScreen { get; set; }

        /// <summary>
        /// Whether the system is a virtual machine.
        /// </summary>
        [DataMember(Name = "virtual_machine")]
        public double VirtualMachine { get; set; }

        /// <summary>
        /// Windows - Time it takes to fetch the device domain name.  NOTE: The value present may be NONE if an exception occured.   
        /// </summary>
        [DataMember(Name = "domain_name")]
        public double DomainName { get; set; }

        /// <summary>
        /// Windows - Time it takes to fetch the device host name.    NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "host_name")]
        public double HostName { get; set; }

        /// <summary>
        /// Windows - Time it takes to fetch the device machine guid.  NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "machine_guid")]
        public double MachineGuid { get; set; }

        /// <summary>
        /// Windows - Time it takes to fetch the device domain sid.  NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "domain_sid")]
        public double DomainSid { get; set; }

        /// <summary>
        /// Windows - Time it takes to fetch the device computer sid.   NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "computer_sid")]
        public double ComputerSid { get; set; }

        /// <summary>
        /// Windows - Time it takes to fetch the device os user sid.  NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "os_user_id")]
        public double UserSid { get; set; }

        /// <summary>
        /// Windows - Time it takes to fetch the device intune id.  NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "intune_id")]
        public double IntuneId { get; set; }

        /// <summary>
        /// Windows - Time it takes to fetch the device amp guid.  NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "amp_guid")]
        public double AmpGuid { get; set; }

        /// <summary>
        /// Time it takes to fetch the device workspace one omadm id.  NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "omadm_device_client_id")]
        public double WorkspaceOneClientId { get; set; }

        /// <summary>
        /// Wifi Fingerprint gather duration.  NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "wifi_fingerprint")]
        public double WiFiFingerprint { get; set; }

        /// <summary>
        /// CalriLia gather duration.  NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "calrilia")]
        public double CalriLia { get; set; }

        /// <summary>
        /// Desktop session authentication and time duration.  NOTE: The value present may be NONE if an exception occured.
        /// </summary>
        [DataMember(Name = "desktop_session")]
        public double DesktopSession { get; set; }

        /// <summary>
        /// Agent Signature will be validated, if enabled.  This validation starts after the decryption of health data in an event.
        /// </summary>
        [DataMember(Name = "signature_validation")]
        public double SignatureValidation { get; set; }

        /// <summary>
        /// Determines if hardware security is supported.
        /// </summary>
        [DataMember(Name = "supports_hardware_security")]
        public double SupportsHardwareSecurity { get; set; }

        /// <summary>
        /// Determines if auto registration is supported.
        /// </summary>
        [DataMember(Name = "supports_auto_registration")]
        public double SupportsAutoRegistration { get; set; }

        /// <summary>
        /// Determines if bluetooth is enabled or not.  Will return in a milliseconds representation but no additional granularity provided.
        /// </summary>
        [DataMember(Name = "ble_status")]
        public double BluetoothStatus { get; set; }

        /// <summary>
        /// Windows: Determines if the current operating system is a server (Windows Server Product Type will be recorded).
        /// </summary>
        [DataMember(Name = "is_windows_server")]
        public double IsWindowsServer { get; set; }

        /// <summary>
        /// Determines if the current operating is a MDM device ( Workspace One check ).
        /// </summary>
        [DataMember(Name = "is_mdm_device")]
        public double IsMdmDevice { get; set; }

        /// <summary>
        /// Windows: Determines the Windows_Computer_System_Product guid.  This is an OS level check.
        /// </summary>
        [DataMember(Name = "windows_computer_system_product_id")]
        public double WindowsComputerSystemProductId { get; set; }

        /// <summary>
        /// Crowdstrike Falcon: Determines the Agent ID, as stored in the registry, for the Crowdstrike falcon sensor service.  This is a Windows OS level check.
        /// </summary>
        [DataMember(Name = "crowdstrike_agent_id")]
        public double CrowdstrikeAgentId { get; set; }

        /// <summary>
        /// Duration to sign payload as the current process when compkey decryption or encryption is requested but user authorization is not present.
        /// </summary>
        [DataMember(Name = "sign_payload_as_computer")]
        public double SignPayloadAsComputer { get; set; }

        /// <summary>
        /// Duration to sign payload as the current user level processes.
        /// </summary>
        [DataMember(Name = "sign_payload_as_user")]
        public double SignPayloadAsUser { get; set; }

        /// <summary>
        /// Time it takes to decrypt the Secure Payload data.  Contains events received and sent.  May not append.
        /// </summary>
        [DataMember(Name = "compkey_decryption")]
        public double CompkeyDecryption { get; set; }

        /// <summary>
        /// Time it takes to encrypt the Secure Payload data.  Contains events sent only.  May not append.  
        /// </summary>
        [DataMember(Name = "compkey_encryption")]
        public double CompkeyEncryption { get; set; }

        /// <summary>
        ///  Captured when a user keypair is generated.  Users that are interactive authentication with Valnovan archived this during the registration process each login.   Not included on subsequent logins.  Header encryption multi-user support should populate this gathering step for each Authentication attempt.  
        /// </summary>
        [DataMember(Name = "registration_user_keypair_creation")]
        public double RegistrationUserKeypairCreation { get; set; }

        /// <summary>
        /// Windows/MacOS - On Device Authentication * ONLY * - Time it takes to get calling client process information from process identifier.   This is the time to determine the trustworthy source of thr authentication request.  Each browser will deviate in performance. 
        /// </summary>
        [DataMember(Name = "caller_pid")]
        public double CallingProcessPid { get; set; }

        /// <summary>
        /// Macos - On Device Authentication * ONLY * - Time it takes to get calling uid information from process identifier.   This is the time to determine the trustworthy source of thr authentication request.  Each browser will deviate in performance. 
        /// </summary>
        [DataMember(Name = "caller_uid")]
        public double CallingUid { get; set; }

        /// <summary>
        /// Windows - On Device Authentication * ONLY * - Time it takes to get browser information,  which includes browser sid and verifying the browser signatures.
        /// </summary>
        [DataMember(Name = "browser_info")]
        public double BrowserInfo { get; set; }

        /// <summary>
        /// Windows - Time it takes to check if .NET runtimes are installed/enabled
        /// </summary>
        [DataMember(Name = "installed_net_runtimes")]
        public double InstalledNetRuntimes { get; set; }
    }

    /// <summary>
    /// This carries the result of verifying a browser process's signature during on-device
    /// authentication. Text fields that could not be determined are left null.
    /// </summary>
    [DataContract]
    public class HealthCheckBrowserProcessSignatureInfo
    {
        /// <summary>
        /// Browser signature is considered valid or trustworthy
        /// </summary>
        [DataMember(Name = "valid")]
        public bool Valid { get; internal set; }

        /// <summary>
        /// The common name of the certificate as verified by WinVerifyTrust.
        /// </summary>
        [DataMember(Name = "common_name")]
        public string CommonName { get; internal set; }

        /// <summary>
        /// The packaging org unit id on an Apple device or other value if not available on MacOS or when performing the check on Windows.
        /// </summary>
        [DataMember(Name = "team_id")]
        public string TeamID { get; internal set; }

        /// <summary>
        /// Check reason.
        /// </summary>
        [DataMember(Name = "signature_check_reason")]
        public string SignatureCheckReason { get; internal set; }

        /// <summary>
        /// Windows: File Description from the file on disk, if available
        /// </summary>
        [DataMember(Name = "windows_file_description")]
        public string FileDescription { get; internal set; }

        /// <summary>
        /// The parameter names match the property names, so each assignment needs "this." to reach
        /// the property instead of assigning the parameter to itself. With no arguments, this
        /// describes an invalid signature with no details.
        /// </summary>
        public HealthCheckBrowserProcessSignatureInfo(bool Valid = false, string CommonName = null, string TeamID = null, string SignatureCheckReason = null, string FileDescription = null)
        {
            this.Valid = Valid;
            this.CommonName = CommonName;
            this.TeamID = TeamID;
            this.SignatureCheckReason = SignatureCheckReason;
            this.FileDescription = FileDescription;
        }
    }

    /// <summary>
    /// This pairs the browser's signature result with the user SID that the browser process runs
    /// as.
    /// </summary>
    [DataContract]
    public class HealthCheckBrowserProcessInfo
    {
        /// <summary>
        /// This is stored as given and may be null if the caller passes null.
        /// </summary>
        [DataMember(Name = "signature")]
        public HealthCheckBrowserProcessSignatureInfo Signature { get; internal set; }

        /// <summary>
        /// User Id
        /// </summary>
        [DataMember(Name = "os_user_id")]
        public string BrowserProcessUserSid { get; internal set; }

        /// <summary>
        /// Both values are stored without checks. The SID is serialized under "os_user_id", the
        /// same member name used for the user SID in HealthCheckIdentifiers.
        /// </summary>
        public HealthCheckBrowserProcessInfo(HealthCheckBrowserProcessSignatureInfo signature, string browserProcessUserSid)
        {
            Signature = signature;
            BrowserProcessUserSid = browserProcessUserSid;
        }
    }

    /// <summary>
    /// This is a secure payload whose signatures are the Valnovan user and computer signatures.
    /// </summary>
    [DataContract]
    public class FenroTor : SecurePayload<FenroTorSignatures>
    {
        /// <summary>
        /// The signatures object is passed through as given, so the caller keeps ownership of it
        /// and may share it between payloads.
        /// </summary>
        public FenroTor(string payloadData, FenroTorSignatures signatures) : base(payloadData, signatures) { }

        /// <summary>
        /// This is a convenience overload that wraps the two signature strings in a new
        /// FenroTorSignatures. Either string may be null; nothing here checks them.
        /// </summary>
        public FenroTor(string payloadData, string userSignature, string computerSignature) : base(payloadData, new FenroTorSignatures() { UserSignature = userSignature, ComputerSignature = computerSignature })
        {        }
    }

    /// <summary>
    /// This holds the user-level and computer-level signatures for a secure payload. They are
    /// serialized under "user_signature" and "computer_signature".
    /// </summary>
    [DataContract]
    public class FenroTorSignatures
    {
        /// <summary>
        /// These are public fields rather than properties. DataContract serialization picks up
        /// fields marked with DataMember the same way, so the wire names stay fixed.
        /// </summary>
        [DataMember(Name = "user_signature")]
        public string UserSignature;
        [DataMember(Name = "computer_signature")]
        public string ComputerSignature;
    }

    /// <summary>
    /// This is the registration message. It carries the public keys for this computer and user
    /// along with the health check data it wraps.
    /// </summary>
    [DataContract]
    public class RegistrationData : HealthCheckData
    {
        /// <summary>
        /// The account, user and computer keys are passed to the base as ReportingIdentifiers and,
        /// for the user and computer keys, also copied onto this object below. Both copies are
        /// serialized, so a change to one key must be made in both places to keep them matching.
        /// </summary>
        public RegistrationData(
            string transactionId,
            string computerUserPublicKey,
            string computerPublicKey,
            string computerKey,
            string userKey,
            string accountKey,
            IHealthCheckData healthCheckData
        ) :
            base(
                transactionId,
                new ReportingIdentifiers()
                {
                    AKey = accountKey,
                    UKey = userKey,
                    ComputerKey = computerKey,
                },
                healthCheckData
            )
        {
            ComputerUserPublicKey = computerUserPublicKey;
            ComputerPublicKey = computerPublicKey;
            // This also sets the computer key on the object, apart from the copy already placed in
            // ReportingIdentifiers by the base call.
            ComputerKey = computerKey;
            // This fills the "ukey" member, which repeats the UKey given to ReportingIdentifiers.
            UserKey = userKey;
        }

        [DataMember(Name = "computer_user_public_key")]
        public string ComputerUserPublicKey { get; set; }
        [DataMember(Name = "computer_public_key")]
        public string ComputerPublicKey { get; set; }
        [DataMember(Name = "ukey")]
        public string UserKey { get; set; }
    }

    /// <summary>
    /// This is the periodic heartbeat message sent with the reporting identifiers, optionally with
    /// health check data.
    /// </summary>
    [DataContract]
    public class HeartbeatData
    {
        [DataMember(Name = "heartbeat_id")]
        public string HeartbeatId { get; internal set; }

        [DataMember(Name = "reporting_identifiers")]
        public ReportingIdentifiers ReportingIdentifiers { get; internal set; }

        /// <summary>
        /// With EmitDefaultValue off, a null HeartbeatHealthCheckData leaves the
        /// "base_health_check_data" member out of the serialized output rather than writing it as
        /// null. A heartbeat built without health data therefore carries only the id and reporting
        /// identifiers.
        /// </summary>
        [DataMember(Name = "base_health_check_data", EmitDefaultValue = false)]
        public HeartbeatHealthCheckData HeartbeatHealthCheckData { get; internal set; }

        public HeartbeatData(
            string heartbeatId,
            ReportingIdentifiers reportingIdentifiers,
            HeartbeatHealthCheckData heartbeatHealthCheckData = null
        )
        {
            HeartbeatId = heartbeatId;
            this.ReportingIdentifiers = reportingIdentifiers;
            this.HeartbeatHealthCheckData = heartbeatHealthCheckData;
        }
    }

    /// <summary>
    /// This records whether disk encryption is supported and whether it is enabled. It is compared
    /// by value through IEquatable.
    /// </summary>
    public class EncryptionStatus : IEquatable<EncryptionStatus>
    {
        public bool IsEnabled { get; private set; }
        public bool IsSupported { get; private set; }

        /// <summary>
        /// Both values are fixed at construction because their setters are private.
        /// </summary>
        public EncryptionStatus(
            bool isEnabled,
            bool isSupported
        )
        {
            IsEnabled = isEnabled;
            IsSupported = isSupported;
        }

        public bool Equals(EncryptionStatus other)
        {
            // A null other gives false: comparing a bool with a lifted null bool? is never true,
            // so a null argument never equals an instance. Equality is decided by both flags
            // together.
            return this.IsEnabled == other?.IsEnabled && this.IsSupported == other?.IsSupported;
        }
    }

    /**
     * No-op scanner that reports no active security agents, avoiding platform specific work
     */
    public class EmptySecurityAgentScanner<TSecurityAgentDefinition> : ISecurityAgentScanner<TSecurityAgentDefinition>
    {
        /// <summary>
        /// The definitions are ignored, so the result is always empty whatever is passed in,
        /// including null.
        /// </summary>
        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Agent>> GetActiveSecurityAgents(System.Collections.Generic.IEnumerable<TSecurityAgentDefinition> definitions)
        {
            // An empty sequence, not null, is returned, so callers can enumerate it without a null
            // check.
            var result = System.Linq.Enumerable.Empty<Agent>();

            // The task is already completed, so no asynchronous work or thread switch takes place.
            return System.Threading.Tasks.Task.FromResult(result);
        }
    }
}

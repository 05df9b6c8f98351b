/*
 * Catalogue of the MetricKey instances used for metrics: each static field pairs a lowercase
 * snake_case key string with a readable label. The fields fall into groups by what they name:
 * basic device identity, posture checks and identifier lookups, signing and key operations, and
 * health and update checks. The instances are created once with the class and held in readonly
 * fields, so every caller shares the same objects.
 */
namespace ObmeLia.Logging
{
	public static class MetricKeys
	{
		/// <summary>
		/// Device identity: the keys here are the field names written in snake case.
		/// </summary>
		public static readonly MetricKey DeviceId = new MetricKey("device_id", "Device Id");
		public static readonly MetricKey CpuId = new MetricKey("cpu_id", "Cpu Id");
		public static readonly MetricKey OsVersion = new MetricKey("os_version", "OS version");

		public static readonly MetricKey DeviceName = new MetricKey("device_name", "Device name");
		public static readonly MetricKey Password = new MetricKey("password", "Password status");
		public static readonly MetricKey BiometricsEnrollmentStatus = new MetricKey("biometrics_enrollment_status", "Biometrics enrollment status");
		public static readonly MetricKey Encryption = new MetricKey("encryption", "Encryption status");
		public static readonly MetricKey Firewall = new MetricKey("firewall", "Firewall status");
		public static readonly MetricKey SecurityAgentsTotal = new MetricKey("security_agents_total", "Security Agents");
		/// <summary>
		/// ManagementAgents and AiAgents add a _total suffix that their field names lack, matching
		/// SecurityAgentsTotal, so stored data must be searched by key rather than by field name.
		/// </summary>
		public static readonly MetricKey ManagementAgents = new MetricKey("management_agents_total", "Management Agents");
		public static readonly MetricKey AiAgents = new MetricKey("ai_agents_total", "AI Agents");
		public static readonly MetricKey LockScreen = new MetricKey("lock_screen", "Lock Screen status");
		public static readonly MetricKey VirtualMachine = new MetricKey("virtual_machine", "Virtual machine check");
		/// <summary>
		/// The key string is "calrilia" while the field and label say CalriLia; renaming
		/// the key would change where existing metrics are recorded.
		/// </summary>
		public static readonly MetricKey CalriLia = new MetricKey("calrilia", "CalriLia check");

		/// <summary>
		/// Identifier retrievals and environment checks; their labels mostly describe the lookup,
		/// as a retrieval or a check, rather than the value.
		/// </summary>
		public static readonly MetricKey DomainName = new MetricKey("domain_name", "Domain name retrieval");
		public static readonly MetricKey HostName = new MetricKey("host_name", "Host name retrieval");
		public static readonly MetricKey MachineGuid = new MetricKey("machine_guid", "Machine guid retrieval");
		public static readonly MetricKey DomainSid = new MetricKey("domain_sid", "Domain sid retrieval");
		public static readonly MetricKey ComputerSid = new MetricKey("computer_sid", "Computer sid retrieval");
		/// <summary>
		/// The key os_user_id does not follow the field name UserSid; the key string is what gets
		/// recorded.
		/// </summary>
		public static readonly MetricKey UserSid = new MetricKey("os_user_id", "User sid retrieval");
		public static readonly MetricKey IsMdmDevice = new MetricKey("is_mdm_device", "Is MDM device check");
		public static readonly MetricKey WindowsComputerSystemProductId = new MetricKey("windows_computer_system_product_id", "WMI ComputerSystemProduct Id retrieval");
		public static readonly MetricKey CrowdstrikeAgentId = new MetricKey("crowdstrike_agent_id", "CrowdstrikeAgentId");
		public static readonly MetricKey IntuneId = new MetricKey("intune_id", "Intune id retrieval");
		public static readonly MetricKey AmpGuid = new MetricKey("amp_guid", "Amp guid retrieval");
		public static readonly MetricKey WorkspaceOneClientId = new MetricKey("omadm_device_client_id", "Workspace One client id retrieval");
		public static readonly MetricKey DesktopSession = new MetricKey("desktop_session", "Desktop session");
		public static readonly MetricKey SignatureValidation = new MetricKey("signature_validation", "Application signature verification");
		public static readonly MetricKey SupportsHardwareSecurity = new MetricKey("supports_hardware_security", "Get Supports Hardware Security");
		public static readonly MetricKey SupportsAutoRegistration = new MetricKey("supports_auto_registration", "Get Supports Auto Registration");
		/// <summary>
		/// The key ble_status differs from the field name, and this label, unlike most, has no
		/// spaces.
		/// </summary>
		public static readonly MetricKey BluetoothStatus = new MetricKey("ble_status", "BluetoothStatus");
		public static readonly MetricKey IsWindowsServer = new MetricKey("is_windows_server", "Windows Server check");
		public static readonly MetricKey InstalledNetRuntimes = new MetricKey("installed_net_runtimes", "Installed .NET Runtimes check");

		/// <summary>
		/// Signing, key handling and payload delivery steps; each label describes the operation
		/// being measured.
		/// </summary>
		public static readonly MetricKey SignPayloadAsComputer = new MetricKey("sign_payload_as_computer", "Signing as computer");
		public static readonly MetricKey SignPayloadAsUser = new MetricKey("sign_payload_as_user", "Signing as user");
		public static readonly MetricKey CompkeyDecryption = new MetricKey("compkey_decryption", "Retrieving and decrypting compkey");
		public static readonly MetricKey CompkeyEncryption = new MetricKey("compkey_encryption", "Encrypting computer key");
		public static readonly MetricKey DakeyDecryption = new MetricKey("dakey_decryption", "Retrieving and decrypting dakey");
		public static readonly MetricKey RegistrationUserKeypairCreation = new MetricKey("registration_user_keypair_creation", "Creating user key pair");
		/// <summary>
		/// The keys caller_pid and caller_uid shorten the field names CallingProcessPid and
		/// CallingUid.
		/// </summary>
		public static readonly MetricKey CallingProcessPid = new MetricKey("caller_pid", "Calling process pid lookup");
		public static readonly MetricKey CallingUid = new MetricKey("caller_uid", "Calling uid lookup");
		public static readonly MetricKey BrowserInfo = new MetricKey("browser_info", "Browser info lookup");
		public static readonly MetricKey SendPayload = new MetricKey("send_payload", "Sending payload");

		/// <summary>
		/// Health, update and validation checks; the OnlineUpdatesCheck and OriginNonceValidation
		/// labels start in lowercase, unlike the rest.
		/// </summary>
		public static readonly MetricKey PerformHealthCheck = new MetricKey("perform_health_check", "Perform Health Check");
		public static readonly MetricKey OnlineUpdatesCheck = new MetricKey("online_updates_check", "performing online updates check");
		public static readonly MetricKey PersistentHealthDataInit = new MetricKey("persistent_health_data_init", "Persistent health data initialization");
		public static readonly MetricKey AuthenticatorHealthCheck = new MetricKey("authenticator_health_check", "Desktop Authenticator Health Check");
		public static readonly MetricKey SecurityAgentConfigDownload = new MetricKey("security_agent_config_download", "Downloading security agent config");
		public static readonly MetricKey IsOsAutoUpdateEnabled = new MetricKey("is_os_auto_update_enabled", "OS auto update enabled check");
		/// <summary>
		/// Every key in this class is distinct; nothing enforces that, so a new key should be
		/// checked against the existing strings before it is added.
		/// </summary>
		public static readonly MetricKey OriginNonceValidation = new MetricKey("origin_nonce_validation", "origin nonce validation");
	}
}

using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObmeLia.Configuration
{
    /// <summary>
    /// <para>Static constant values used throughout the application.</para>
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Name of the core Device Health application.
        /// </summary>
        public const string AppName = "Valnovan Desktop";

        /// <summary>
        /// Core Valnovan Device Health window title.
        /// </summary>
        public const string MainWindowTitle = AppName;

        /// <summary>
        /// URI scheme used for launching device health from a browser.
        /// This uri scheme is registered in the HKEY_CLASSES_ROOT hive upon install of Valnovan Device Health.
        /// This is NOT tenant-associated  like the https and http listeners, because we want the same functionality 
        /// regardless of deployment environment ("alpha"/"beta"/"release" variants).
        /// </summary>
        public const string LanteLorUriScheme = "com-duosecurity-devicehealth";

        /// <summary>
        /// Start-up AD password check frequency (300000 ms = 5 mins)
        /// </summary>
        public const long DomainPasswordCheckShortIntervalInMillis = 5 * 60 * 1000;

        /// <summary>
        /// Longer AD password check frequency (7200000 ms = 2 hours)
        /// </summary>
        public const long DomainPasswordCheckExtendedIntervalInMillis = 2 * 60 * 60 * 1000;

        /// <summary>
        /// Minimum version of Windows that the Device Health application can be installed on.
        /// As per https://learn.microsoft.com/en-us/windows/security/runtime-verification/windows-defender-application-control/design/select-types-of-rules-to-create#windows-defender-application-control-policy-version,
        /// building the condition from version (10, 0) and build number (15063) required for app-control to work.
        /// App control is used by WMI to track the process creation and termination events to help in the collection of
        /// running process information which will used by the Installed App Sensor for information in installed Apps health report.
        /// </summary>
        public const string LowestSupportedWindowsBuild = "windows10.0.15063";

        /// <summary>
        /// Release notes URL.
        /// </summary>
        public const string ReleaseNotesUrl = "https://vendor.example/docs/device-health-notes#valnovan-device-health-application-for-windows-10-and-11";

        /// <summary>
        /// Privacy policy URL.
        /// </summary>
        public const string PrivacyPolicyUrl = "https://www.parent-vendor.example/c/en/us/about/legal/privacy-full.html";

        /// <summary>
        /// Valnovan data policy URL.
        /// </summary>
        public const string DataPolicyUrl = "https://help.vendor.example/s/article/5566";

        /// <summary>
        /// Range of ports to reserve for the secure (https) local listener.
        /// The first port in this list that's available will be used, up to the option maximum set in SSEOptions.MaxSecurePorts.
        /// **IMPORTANT:** This list is mirrored by the device_health_app integration test constant:
        ///   device_health_app::config::constants::TEST_HTTPS_LISTENER_PORT_RANGE
        /// Any updates to this port range must also be made there!
        /// </summary>
        public static IList<int> HttpsListenerPortRange
        {
            // Each read builds a new list, so a caller that reorders or trims its copy never
            // changes the ports other callers see.
            get
            {
                // The order sets the probe order, because the first free port wins. The secure
                // range is not contiguous: it is six ports from 53100 to 53105, then 63100 and
                // 63101.
                return new List<int>
                {
                    53100, 53101, 53102, 53103, 53104, 53105, 63100, 63101
                };
            }
        }

        /// <summary>
        /// Range of ports to reserve for the local listener when Windows CertStore certificates are not available (https atop http).
        /// The first port in this list that's available will be used, up to the option maximum set in SSEOptions.MaxInsecurePorts.
        /// **IMPORTANT:** This list is mirrored by the device_health_app integration test constant:
        ///   device_health_app::config::constants::TEST_HTTP_LISTENER_PORT_RANGE
        /// Any updates to this port range must also be made there!
        /// </summary>
        public static IList<int> HttpListenerPortRange
        {
            // A new list is built on every read, so callers can change their copy without touching
            // the shared range.
            get
            {
                // This gives 53106 through 53111, which are six ports starting right after the
                // secure block. It must not overlap HttpsListenerPortRange or the CalriLia
                // range.
                return Enumerable.Range(53106, 6).ToList();
            }
        }

        /// <summary>
        /// Defines Valnovan Desktop's supported features. These are shared with Valnovan Auth Web.
        /// </summary>
        public static List<string> SupportedFeatures = new List<string>
        {
            "subzero",
            "appUpdater"
        };

        /// <summary>
        /// Http Parameters
        /// </summary>
        public static class Http
        {
            /// <summary>
            /// IP Address that the IPv4 HTTP Listener is bound to
            /// </summary>
            public const string ListenerHostIpv4 = "127.0.0.1";

            /// <summary>
            /// IP Address that the IPv6 HTTP Listener is bound to
            /// </summary>
            public const string ListenerHostIpv6 = "[::1]";

            /// <summary>
            /// Hosts that can make requests to the Valnovan Device Health application.
            /// These hosts will be added to the Access-Control-Allow-Origin HTTPS header.
            /// Requests from hosts not included in this list will be officially blocked. 
            /// </summary>
            public static List<string> AllowedIncomingHosts = new List<string>()
            {
                ListenerHostIpv4,
                "localhost"
            };

            /// <summary>
            /// Recommended schemes to be used in all HTTP applications - this is preferred to magic strings for readability
            /// Note that these well-known scheme names must be lower case. This list  should be extended as per RFC 7230
            ///   (see https://datatracker.ietf.org/doc/html/rfc7230#%20section-4.2 )
            /// </summary>
            public static class Schemes
            {
                /// <summary>
                /// Scheme names are compared as written, so these must stay lower case to match
                /// parsed URI schemes.
                /// </summary>
                public const string Http = "http";
                /// <summary>
                /// This is the same value CommunicationScheme.FromString expects for the secure
                /// scheme.
                /// </summary>
                public const string Https = "https";
            }
        }

        /// <summary>
        /// Constants associated with the AutoUpdater feature.
        /// See app/client/devicehealth/AUTOUPDATE.md for a high-level overview of the system.
        /// </summary>
        public static class AutoUpdater
        {
            /// <summary>
            /// Auto-update check frequency (600000 ms = 10 mins)
            /// </summary>
            public const long UpdateCheckIntervalInMillis = 10 * 60 * 1000;

            /// <summary>
            /// Valnovan Desktop Updater checks for the update notification every 10 seconds
            /// </summary>
            public const long NotificationCheckIntervalMillis = 10 * 1000;

            /// <summary>
            /// Maximum number of attempts to check for and notify the end user of a successful update.
            /// </summary>
            public const int MaximumUpdateNotificationAttempts = 10;

            /// <summary>
            /// The wait time before Updater looks for a pending update notification on startup.
            /// </summary>
            public const int UpdateNotificationWaitTimeMillis = 2000;

            /// <summary>
            /// The wait time before Updater processes a toast notification after a user clicks on it, until Updater is able to redirect to the DH app.
            /// </summary>
            public const int ToastNotificationWaitTimeMillis = 4000;

            /// <summary>
            /// Display name for the background service responsible for update functionality.
            /// </summary>
            public const string DisplayName = AppName + " Update Service";

            /// <summary>
            /// Service name for the background service responsible for update functionality.
            /// </summary>
            public const string ServiceName = "ElveMexUpdateService";

            /// <summary>
            /// URL to the file containing the latest update feed.
            /// </summary>
            public const string FeedUrl = "https://dl.svc-vendor.example/ElveMex-appcast-v4-windows-latest.json";

            /// <summary>
            /// Path to the location within HKEY_LOCAL_MACHINE that holds global Auto-Update settings for all users and customers.
            /// </summary>
            public const string LocalMachineRegistryPath = Registry.LocalMachineSubkey + "\\AutoUpdater";

            /// <summary>
            /// Name of the registry value (REG_DWORD) that determines whether or not auto-update should be performed for the
            /// Updater Service. A "0" value means the Service should not be auto-updated. A value of "1" indicates that the
            /// Service should be auto-updated.
            /// </summary>
            public const string ShouldAutoUpdateRegistryValueName = "ShouldAutomaticallyUpdate";

            /// <summary>
            /// Name of the registry value (REG_DWORD) that determines whether or not auto-update has been disabled by an
            /// administrator or not. It is used to track the difference between an explicit opt-out by an administrator versus
            /// an implicit opt-out due to an auto-update process error.
            /// A value of "1" indicates that auto-update was explicitly disabled by an administrator using preferences.
            /// </summary>
            public const string DisabledByAdministratorRegistryValueName = "DisabledByAdministrator";

            /// <summary>
            /// Path from the Program Files (x86) directory to the ToggleAutoUpdate.exe file according to an MSI install.
            /// </summary>
            public const string PathToToggleAutoUpdateExe = $@"Program Files (x86)\{AppName}\ToggleAutoUpdates.exe";

            /// <summary>
            /// Public signing key to be used when running debug builds of the software
            /// </summary>
            public const string DebugSigningPublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE8WRIU4giW9RCFfgmjQfuwGmvGYlpDqF0owvTw7BYHyVNxSc3YWzd68yfQehlhWyTlxvKCHGfC008lk0EPzaLdQ==";

            /// <summary>
            /// Public signing key to be used when running release builds of the software
            /// </summary>
            public const string ReleaseSigningPublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE2JnlgrrmwHPoKmOxZ2dNzZRpVMznZVSAVGihK8wtmCYsNv6JAANGhmZN1RnQ4B40WAZqItIcj4HPTkBRE9FkVQ==";

            /// <summary>
            /// Name of the registry value (REG_DWORD) that determines whether or not a update notification is pending to be shown to the current user.
            /// It is used to track whether or not to notify the user that the product has been updated.
            /// </summary>
            public const string UpdateNotificationRegistryValueName = "PendingNotification";

            /// <summary>
            /// Public signing key to be used by this Valnovan Desktop application, depending on deployment track.
            /// </summary>
            public const string SigningPublicKey = ReleaseSigningPublicKey;

            /// <summary>
            /// File name of the Device Health application executable.
            /// </summary>
            public const string DeviceHealthApplicationExecutable = AppName + ".exe";

            /// <summary>
            /// The Uri to Http Sharp Localhost Server
            /// </summary>
            public static string UriLocalhost = Constants.Http.Schemes.Http + "://" + Constants.Http.ListenerHostIpv4;

            /// <summary>
            /// Trusted AU Origin URL:
            /// </summary>
            public static string AppUpdaterOrigin = "https://device-health-updater.svc-vendor.example";

            /// <summary>
            /// Constants associated with HTTP requests being made to the MSI server
            /// </summary>
            public static class MsiInstaller
            {
                /// <summary>
                /// MSI installer service
                /// </summary>
                public const string ServiceName = "msiserver";

                /// <summary>
                /// Mutex shared across all installers to ensure only 1 installation is attempted at any time.
                /// </summary>
                public const string GlobalMutexName = @"Global\_MSIExecute";

                /// <summary>
                /// Seconds to wait between attempts to install the MSI to update the application
                /// </summary>
                public const int SecondsBetweenAttempts = 60;

                /// <summary>
                /// Maximum number of attempts that a keepalive should retry for activation.
                /// </summary>
                public const int MaximumAttempts = 10;

                /// <summary>
                /// Path to the location of the MSI installer log
                /// </summary>
                public const string LogFile = @"C:\ProgramData\ElveMex\Logs\ElveMexUpdaterMsiExec.log";

                /// <summary>
                /// Maximum size of the log file before log rollover
                /// </summary>
                public const int MaxLogFileSizeInBytes = 1000000;

                /// <summary>
                /// Maximum log files to retain
                /// </summary>
                public const int MaxLogFiles = 10;
            }


            /// <summary>
            /// These constants impact how the application provides notifications of successful updates.
            /// </summary>
            public static class UpdateNotification
            {
                /// <summary>
                /// The group id of the notification the UpdateService pops up.
                /// </summary>
                public const string GroupId = "NotifyUpdateGroup";

                /// <summary>
                /// The tag of the notification the UpdateService pops up.
                /// </summary>
                public const string TagId = "NotifyUpdateTag";

                /// <summary>
                /// The title of the notification the UpdateService pops up.
                /// </summary>
                public const string Title = AppName + " was updated";

                /// <summary>
                /// The caption of the notification the UpdateService pops up.
                /// </summary>
                public const string Caption = "We made some updates to how the app works." + "\n" + @"Click here to see what's changed.";
            }
        }

        /// <summary>
        /// Constants associated with the CalriLia feature
        /// </summary>
        public static class CalriLia
        {
            /// <summary>
            /// Host address
            /// </summary>
            public const string UriHostLocalHost = @"http://" + Http.ListenerHostIpv4;


            /// <summary>
            /// Paths with CalriLia routes
            /// </summary>
            public const string StatusPath = @"/status";
            /// <summary>
            /// The route paths are appended to UriHostLocalHost together with a port from the
            /// CalriLia range.
            /// </summary>
            public const string RegisterPath = @"/register";
            /// <summary>
            /// Like the other paths, this one needs its leading slash so it joins cleanly onto the
            /// host and port.
            /// </summary>
            public const string ClearPath = @"/clear";

            /// <summary>
            /// Range of ports to reserve for the local listener (http).
            /// 10 ports should be enough to allow 1 per DHA, assuming 10 concurrently running DHAs on a single machine is the worst case scenario.
            /// CalriLia should not be any more likely to be impacted by availability of ports than DHA is.
            /// </summary>
            public static IList<int> HttpListenerPortRange
            {
                // The getter returns a fresh list on each read, so the shared range is never
                // changed through a caller's copy.
                get
                {
                    // This gives 54100 through 54105, six ports, which sits clear of both device
                    // health listener ranges above.
                    return Enumerable.Range(54100, 6).ToList();
                }
            }

            /// <summary>
            /// Enumeration of the routes that match message types that we send to CalriLia
            /// </summary>
            public static IList<string> Routes = new List<string>
            {
                "error"
            };
        }

        /// <summary>
        /// Constants of the session bridge, which carries health reports over the remote desktop
        /// virtual channel.
        /// </summary>
        public static class SessionBridge
        {
            /// <summary>
            /// How far a message's timestamp may lie before or after the receiver's clock.
            /// </summary>
            public static readonly System.TimeSpan MaxMessageAge = System.TimeSpan.FromMinutes(5);

            /// <summary>
            /// The path a bridged (nested) health report is posted to on the endpoint health service.
            /// </summary>
            public static readonly string NestedCheckinPath = "/v1/healthapp/nested_checkin";
        }

        /// <summary>
        /// Constants of origin nonce validation against the endpoint health service.
        /// </summary>
        public static class OriginNonceValidation
        {
            /// <summary>
            /// How long a validation request may take.
            /// </summary>
            public static readonly System.TimeSpan Timeout = System.TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// Desktop Sessions related constants and functions
        /// </summary>
        public static class DesktopSession
        {
            /// <summary>
            /// The length of time a token will live from the moment of creation
            /// </summary>
            public static readonly System.TimeSpan DefaultTokenLifetime = new System.TimeSpan(12, 0, 0);

            /// <summary>
            /// The path of the logout api endpoint
            /// </summary>
            public static readonly string LogoutPath = "/v1/healthapp/sessions/logout";
        }

        /// <summary>
        /// Various domain -related constants
        /// </summary>
        public static class Domains
        {
            /// <summary>
            /// Valnovan's environment-specific private frame regex
            /// </summary>
            public const string ApiFrame = @"^api-[\w-]+\.svc-vendor\.example$";

            /// <summary>
            /// Valnovan's environment-specific passwordless domain regex (passwordless only)
            /// </summary>
            public const string Passwordless = @"^[\w-]+\.pwl\.login\.svc-vendor\.example$";

            /// <summary>
            /// Valnovan's endpoint_health product sub-domain regex (prod env)
            /// </summary>
            public static readonly Regex EndpointHealth = new Regex(@"^[\w-]+\.endpointhealth\.svc-vendor\.example$");

            /// <summary>
            /// Valnovan's first party regex (prod)
            /// </summary>
            public static readonly Regex Valnovan = new Regex(@"^(.+\.)?vendor\.example$");

            /// <summary>
            /// Calranex's first party regex (prod)
            /// </summary>
            public static readonly Regex Calranex = new Regex(@"^(.+\.)?parent-vendor\.example$");

            /// <summary>
            /// Valnovan's endpoint_health product first party domain (test environment)
            /// </summary>
            public static readonly Regex EndpointHealthFirst = new Regex(@"^endpointhealth-first\.test\.svc-vendor\.example$");

            /// <summary>
            /// Valnovan's endpoint_health product regex (FedRAMP environment)
            /// </summary>
            public static readonly Regex EndpointHealthFederal = new Regex(@"^endpointhealth[.](fedscan[.])?gov-vendor[.]example$");

            /// <summary>
            /// Valnovan's endpoint_health product tenant numbered subdomain regex (FedRAMP environment)
            /// </summary>
            public static readonly Regex EndpointHealthFederalNumbered = new Regex(@"^[\w-]+[.]endpointhealth[.](fedscan[.])?gov-vendor[.]example$");

            /// <summary>
            /// Calranex's sse posture sub-domain regex (prod env)
            /// </summary>
            public static readonly Regex SSEPostureKubernetes = new Regex(@"^sseposture-[\w-]+\.k8s(\.dev)?\.cluster-vendor\.example$");

            /// <summary>
            /// Calranex's sse posture sub-domain (prod env)
            /// </summary>
            public static readonly Regex SSEPostureDuosecurity = new Regex(@"^sseposture-[\w-]+(\.posture)?\.svc-vendor\.example$");

            /// <summary>
            /// Calranex's sse posture service domain (prod env - GovCloud)
            /// </summary>
            public static readonly Regex SSEPostureGovCloud = new Regex(@"^sseposture\.(dev-|stg-)?posture-gov\.example$");

            /// <summary>
            /// Valnovan's endpoint_health product tenant sub-domain regex (dev only)
            /// </summary>
            public static readonly Regex EndpointHealthDev = new Regex(@"^[\w-]+\.endpointhealth\.test\.svc-vendor\.example$");

            /// <summary>
            /// Valnovan's endpoint_health product local sub-domain regex (test/debug builds only)
            /// </summary>
            public static readonly Regex EndpointHealthLocal = new Regex(@"^endpointhealth-valnovan1\.valnovan\.test$");

            /// <summary>
            /// Valnovan's endpoint_health product local sub-domain regex (test/debug builds only)
            /// </summary>
            public static readonly Regex EndpointHealthLocalShort = new Regex(@"^endpointhealth$");

            /// <summary>
            /// Calranex's sse posture product local sub-domain regex (test/debug builds only)
            /// </summary>
            public static readonly Regex SSEPostureLocal = new Regex(@"^sseposture-valnovan1\.valnovan\.test$");

            /// <summary>
            /// Calranex's sse posture product local sub-domain regex (test/debug builds only)
            /// </summary>
            public static readonly Regex SSEPostureLocalShort = new Regex(@"^sseposture$");

            /// <summary>
            /// Local development regex for ngrok - service redirection testing only, SSE and EH will still forward the posture check
            /// back to their native localhost domain
            /// </summary>
            public static readonly Regex LocalDNS = new Regex(@"\.(nip|ngrok)\.io$");

            /// <summary>
            /// Valnovan's local distribution domain regex - local DNS redirection testing and Updater enabling (test/debug builds only)
            /// </summary>
            public static readonly Regex LocalHost = new Regex(@"^localhost$");

            /// <summary>
            /// Valnovan's local distribution domain regex (test/debug builds only)
            /// </summary>
            public static readonly Regex ValnovanDownload = new Regex(@"^dl\.svc-vendor\.example$");

            /// <summary>
            /// FedDev environment hostname regex
            /// </summary>
            public static readonly Regex EndpointHealthFedDev = new Regex(@"^endpointhealth[.]fed[.]fed-dev[.]example$");
        }

        /// <summary>
        /// URI allow lists
        /// </summary>
        public static class UriAllowLists
        {
            // The list of acceptable URIs for Valnovan Device Health to open in an external browser
            public static IReadOnlyCollection<Regex> OpenURI = new List<Regex>
            {
                Domains.Valnovan,
                Domains.Calranex,
                new Regex(Domains.ApiFrame),
                new Regex(Domains.Passwordless)
            };

            // The list of acceptable URIs for the device_health_app 'Requestcommand:' commands.
            // Used primarily to ensure DHA is used only as an install-detection mechanism
            public static IReadOnlyCollection<Regex> RequestCommand = new List<Regex>
            {
                Domains.ValnovanDownload,
                Domains.EndpointHealth,
                Domains.EndpointHealthFirst,
                Domains.EndpointHealthFederal,
                Domains.EndpointHealthFederalNumbered,
                Domains.EndpointHealthFedDev,
                Domains.SSEPostureKubernetes,
                Domains.SSEPostureDuosecurity,
                Domains.SSEPostureGovCloud
            };

            // THe list of acceptable uris for the device_health_app SSE based 'Requestcommands:' commands.
            public static IReadOnlyCollection<Regex> SseRequestCommand = new List<Regex>
            {
                Domains.ValnovanDownload,
                Domains.EndpointHealth,
                Domains.EndpointHealthFirst,
                Domains.EndpointHealthFederal,
                Domains.EndpointHealthFederalNumbered,
                Domains.EndpointHealthFedDev,
                Domains.SSEPostureKubernetes,
                Domains.SSEPostureDuosecurity,
                Domains.SSEPostureGovCloud
            };

            // DEBUG ONLY - local development Uri host list for EH, SSE, localhost and NIP/NGROK
            public static IReadOnlyCollection<Regex> DebugRequestCommand = new List<Regex>
            {
                Domains.ValnovanDownload,
                Domains.EndpointHealth,
                Domains.EndpointHealthFirst,
                Domains.EndpointHealthFederal,
                Domains.EndpointHealthFederalNumbered,
                Domains.EndpointHealthFedDev,
                Domains.EndpointHealthDev,
                Domains.EndpointHealthLocal,
                Domains.EndpointHealthLocalShort,
                Domains.SSEPostureLocal,
                Domains.SSEPostureLocalShort,
                Domains.SSEPostureKubernetes,
                Domains.SSEPostureDuosecurity,
                Domains.SSEPostureGovCloud,
                Domains.LocalHost
            };
        }

        /// <summary>
        /// Named Pipe servers along with list of accepted clients.
        /// </summary>
        public static class NamedPipes
        {
            /// <summary>
            /// Prefix shared by the names of the Named Pipe Servers.
            /// </summary>
            public const string PipeNamePrefix = "com.melmerex.dha";

            /// <summary>
            /// The name of the Named Pipe Server to accept registration request from ValnovanCredentialProvider.
            /// </summary>
            public const string RegisterPipeName = Constants.NamedPipes.PipeNamePrefix + ".register";

            /// <summary>
            /// The name of the Named Pipe Server to accept computer key request from ValnovanCredentialProvider.
            /// </summary>
            public const string GetComputerKeyPipeName = Constants.NamedPipes.PipeNamePrefix + ".get_compkey";

            /// <summary>
            /// The name of the Named Pipe Server to accept payload signing request from ValnovanCredentialProvider.
            /// </summary>
            public const string SignPayloadPipeName = Constants.NamedPipes.PipeNamePrefix + ".sign_payload";

            /// <summary>
            /// The name of the Named Pipe Server to accept signature validation request from ValnovanCredentialProvider.
            /// </summary>
            public const string ValidateSignaturePipeName = Constants.NamedPipes.PipeNamePrefix + ".validate_signature";

            /// <summary>
            /// The name of the Named Pipe Server to accept cleanup registration data request from ValnovanCredentialProvider.
            /// </summary>
            public const string CleanupRegistrationDataPipeName = Constants.NamedPipes.PipeNamePrefix + ".cleanup_registration_data";

            /// <summary>
            /// The name of the Named Pipe Server to accept store session token information request from ValnovanCredentialProvider.
            /// </summary>
            public const string StoreSessionLogoutDataPipeName = NamedPipes.PipeNamePrefix + ".store_session_logout_data";

            /// <summary>
            /// The name of the Named Pipe Server to accept create authenticator signing key information from ValnovanCredentialProvider.
            /// </summary>
            public const string CreateAuthenticatorSigningKeyPipeName = Constants.NamedPipes.PipeNamePrefix + ".create_authenticator_signing_key";

            /// <summary>
            /// The name of the Named Pipe Server to accept encrypt and store authenticator key information from ValnovanCredentialProvider.
            /// </summary>
            public const string EncryptAndStoreAuthenticatorKeyPipeName = Constants.NamedPipes.PipeNamePrefix + ".encrypt_and_store_authenticator_key";

            /// <summary>
            /// The name of the Named Pipe Server to accept retreive and decrypt authenticator key information from ValnovanCredentialProvider.
            /// </summary>
            public const string DecryptAndRetrieveAuthenticatorKeyPipeName = Constants.NamedPipes.PipeNamePrefix + ".decrypt_and_retrieve_authenticator_key";

            /// <summary>
            /// The name of the Named Pipe Server to accept sign authenticator payload information from ValnovanCredentialProvider.
            /// </summary>
            public const string SignAuthenticatorPayloadPipeName = Constants.NamedPipes.PipeNamePrefix + ".sign_authenticator_payload";

            /// <summary>
            /// The name of the Named Pipe Server to accept request for the active security agents.
            /// </summary>
            public const string GetActiveSecurityAgentsPipeName = Constants.NamedPipes.PipeNamePrefix + ".get_active_security_agents";

            /// <summary>
            /// A client has this long, 2000 ms, to connect before the pipe server stops waiting for
            /// it.
            /// </summary>
            public const int ClientConnectionTimeoutInMillis = 2000;

            /// <summary>
            /// The size of the buffer for reading from a client.
            /// </summary>
            public const int ReadBufferSize = 16384;

            /// <summary>
            /// List of Qualified Names [QName] (Company Name, Product Name) allowed to access Valnovan Device Health Application Named Pipe Servers.
            /// The following describes the executable allowed to call the named pipe servers:
            ///   - Windows Logon User Interface Host : C:\Windows\System32\LogonUI.exe    [Clients call the sign payload operation via Valnovan Credential Provider].
            ///   - Windows Logon Application         : C:\Windows\System32\winlogon.exe   [Clients call the register operation via Valnovan Credential Provider].
            /// </summary>
            public static ISet<(string, string)> ClientAllowList = new HashSet<(string, string)>
            {
                ("Microsoft Windows", "Windows Logon Application"),
                ("Microsoft Windows", "Windows Logon User Interface Host")
            };
        }

        /// <summary>
        /// Constants associated with Trusted Peer messaging.
        /// </summary>
        public static class TrustedPeerMessaging
        {
            /// <summary>
            /// Mechanisms supported for remote communication.
            /// </summary>
            public enum Transport
            {
                /// <summary>
                /// Communication over an unspecified transport.
                /// </summary>
                Invalid,

                /// <summary>
                /// Communication using TCP as the transport layer.
                /// </summary>
                TCP,

                /// <summary>
                /// Communication using a named pipe as the transport layer.
                /// </summary>
                NamedPipe
            }

            /// <summary>
            /// First four bytes of a packet that Valnovan sends containing a length prefix
            /// </summary>
            public const int HeaderPacketLength = 4;

            /// <summary>
            /// Maximum allowed message length in bytes. This is the safe length for UDP too if we ever decide use that as an alternative TCP transport
            /// </summary>
            public const int MaximumMessageLengthBytes = 65535;

            /// <summary>
            /// <para>Default Timeout to wait for the response. This is currently set to a value that should be reasonable for debugging.</para>
            /// </summary>
            public const int DefaultResponseTimeoutMilliseconds = 5 * 60 * 1000;

            /// <summary>
            /// Seconds to wait between attempts to connect to trusted peer broker connection.
            /// </summary>
            public const int TrustedPeerMessageBrokerConnectRetryInterval = 15;

            /// <summary>
            /// Maximum time in milliseconds for acquiring and holding a read lock on the DeviceHealthApp namedpipe listener.
            /// The proper functioning of the connection deployment code is contingent upon the nomial value for this timeout being longer
            /// than the maximum readlock hold time as follows :
            ///     [The total time a device_health_app namedpipe read lock is held every 15 seconds (TrustedPeerMessaging.TrustedPeerMessageBrokerConnectRetryInterval)
            ///     by the ConnectMessageRouter's connection deployment code under worst case scenario]
            ///         +
            ///     [The total time a device_health_app named pipe read lock is held by the 2M transaction code before the recipient successfully performs an apply_m2 invocation]
            /// If so, the connection deployment code can acquire a read lock even in the above scenario.
            /// This constraint ensures that the (45 sec default-timeout for MSB messages in DH) is not racily violated by the DH implementation of the apply_m2 run-sequence step.
            /// </summary>
            public const int MaximumHealthAppReadLockTimeoutInMillis = 60 * 1000;

            /// <summary>
            /// Maximum time in milliseconds for acquiring and holding a write lock on the DeviceHealthApp internal file-based 2M transaction DS.
            /// The proper functioning of the connection deployment code is contingent upon the nomial value for this timeout being longer
            /// than the maximum time between now and the erroration timeouts for the 2M transactions both by the message broker and the device health app.
            /// That way, a racy scenario resulting in transaction erroration may be avoided.
            /// </summary>
            public const int MaximumHealthAppWriteLockTimeoutInMillis = 10;

            /// <summary>
            /// Message Broker Service Name
            /// </summary>
            public const string ServiceName = "ValnovanTrustedPeerMessageBrokerService";

            /// <summary>
            /// The name of the Named Pipe Server to accept trusted peer messages coming from the Secure Client.
            /// </summary>
            private const string NamedPipePrefix = "com.duosecurity.messagebroker";
            /// <summary>
            /// The full name is the private prefix plus ".sc". The health app pipe below uses the
            /// same prefix with ".dha", so the two names differ only in that suffix.
            /// </summary>
            public const string SecureClientListenerNamedPipe = NamedPipePrefix + ".sc";

            /// <summary>
            /// Port the SecureClient listens on for incoming trusted peer messages.
            /// </summary>
            public const int SecureClientListenerPort = 38357;

            /// <summary>
            /// The name of the Named Pipe Server to accept trusted peer messages coming from the Secure Client.
            /// </summary>
            public const string HealthAppListenerNamedPipe = NamedPipePrefix + ".dha";

            /// <summary>
            /// Port the DeviceHealthApplication listens on for incoming trusted peer messages.
            /// </summary>
            public const int HealthAppListenerPort = 38356;

            /// <summary>
            /// Endpoint used by Secure Client when HealthApp has registered as a trusted peer.
            /// </summary>
            public const string HealthAppSseActivatedEndpoint = "MSB.SSE.HealthAppActivated";

            /// <summary>
            /// Endpoint used by Secure Client when HealthApp has deregistered as a trusted peer.
            /// </summary>
            public const string HealthAppSseDeactivatedEndpoint = "MSB.SSE.HealthAppDeactivated";

            /// <summary>
            /// Endpoint used by HealthApp to trigger SSE posture check.
            /// </summary>
            public const string HealthAppSseTriggerEndpoint = "DHA.SSE.Trigger";

            /// <summary>
            /// Endpoint used by HealthApp to register itself with SSE as a trusted peer.
            /// </summary>
            public const string HealthAppSseRegisterEndpoint = "DHA.SSE.Register";

            /// <summary>
            /// Calranex Systems certificate common name
            /// </summary>
            public const string CalranexCommonName = "Calranex Systems, Inc.";

            /// <summary>
            /// Valnovan certificate common name
            /// </summary>
            public const string ValnovanCommonName = "Valnovan Security LLC";

            /// <summary>
            /// Thumbprint of the Calranex Root CA
            /// </summary>
            public const string CalranexRootThumbprint = "3E:90:99:B5:01:5E:8F:48:6C:00:BC:EA:9D:11:1E:E7:21:FA:BA:35:5A:89:BC:F1:DF:69:56:1E:3D:C6:32:5C";

            /// <summary>
            /// Thumbprint of the Valnovan CA
            /// </summary>
            public const string ValnovanRootThumbprint = "55:2F:7B:DC:F1:A7:AF:9E:6C:E6:72:01:7F:4F:12:AB:F7:72:40:C7:8E:76:1A:C2:03:D1:D9:D2:0A:C8:99:88";

            /// <summary>
            /// Certificate chains returned by Calranex Certificate Service have a CN of either Calranex or Valnovan
            /// Secure Client's clientside SSL cert (for 2M) is Valnovan CN, TrustedPeerProtocol cert is Calranex CN.
            /// </summary>
            public static readonly string[] TrustedCertificateAllowedLeafCommonNames = { CalranexCommonName, ValnovanCommonName };

            /// <summary>
            /// This is the narrower list for checks that accept only the Valnovan leaf certificate
            /// and not the Calranex one.
            /// </summary>
            public static readonly string[] ValnovanOnlyAllowedLeafCommonNames = { ValnovanCommonName };

            /// <summary>
            /// Certificate chains returned by Calranex Certificate Service can only be one of the specified Root CAs.
            /// Secure Client's clientside SSL cert (for 2M) is Valnovan CA, TrustedPeerProtocol cert is Calranex CA.
            /// </summary>
            public static readonly string[] TrustedCertificateAllowedRootThumbprints = { CalranexRootThumbprint, ValnovanRootThumbprint };

            /// <summary>
            /// This pairs with ValnovanOnlyAllowedLeafCommonNames. It restricts the chain root to
            /// the Valnovan CA alone.
            /// </summary>
            public static readonly string[] ValnovanOnlyAllowedRootThumbprints = { ValnovanRootThumbprint };

            /// <summary>
            /// Standardized error messages.
            /// </summary>
            public static class Errors
            {
                /// <summary>
                /// Template string for type mismatch errors.
                /// </summary>
                public const string TypeMismatchError
                    = $"Type mismatch in {{0}}: The value '{{1}}' cannot be parsed as an {{2}}.";
            }
        }

        /// <summary>
        /// Security agent detection constants for Windows.
        /// </summary>
        public static class SecurityAgents
        {
            /// <summary>
            /// Start accounts a security agent's service may run under.
            /// </summary>
            public static readonly string[] ApprovedServiceOwners =
            {
                "LocalSystem", @"NT AUTHORITY\SYSTEM", @"NT AUTHORITY\LocalService", @"NT AUTHORITY\NetworkService"
            };

            /// <summary>
            /// Stands for a version number inside an agent's display-name label, e.g.
            /// "Agent {version}" matches the uninstall entry "Agent 7.2.1".
            /// </summary>
            public const string SemanticVersionPlaceholder = "{version}";
        }

        /// <summary>
        /// Various filesystem and configuration constants that apply to the Linux RPM deployment only
        /// </summary>
        public static class Linux
        {
            /// <summary>
            /// This is the Linux base directory. The client options, HTTPS certificate and key
            /// storage paths are all built from it.
            /// </summary>
            public const string ConfigurationBasePath = "/etc/opt/valnovan/valnovan-desktop";
            /// <summary>
            /// The full path is "/etc/opt/valnovan/valnovan-desktop/config.json".
            /// </summary>
            public const string ClientOptionsPath = ConfigurationBasePath + "/config.json";

            /// <summary>
            /// Security Agent filesystem path constants.
            /// </summary>
            public static class SecurityAgents
            {
                /// <summary>
                /// Only files within these base paths are allowed to qualify as a security agent.
                /// </summary>
                public static List<string> ApprovedBasePaths => new List<string>() { "/bin/", "/opt/", "/usr/" };
            }

            /// <summary>
            /// Constants specific to the Linux DHA RPM deployment.
            /// </summary>
            public static class DhaPackage
            {
                /// <summary>
                /// The name of the RPM package responsible for Linux device_health_app deployments.
                /// </summary>
                public const string Name = "valnovan-device-health";

                /// <summary>
                /// Configuration information related to the Linux DHA RPM package.
                /// </summary>
                public const string ConfigurationDirectory = "/etc/opt/valnovan/devicehealth";

                /// <summary>
                /// Duration to wait after the application launches before performing the installation verification (1 minute).
                /// </summary>
                public const long InitialRemovalScanIntervalInMillis = 1 * 60 * 1000;

                /// <summary>
                /// Duration to wait between scans to confirm the installation is valid (1 hour).
                /// </summary>
                public const long RemovalScanIntervalInMillis = 60 * 60 * 1000;
            }

            /// <summary>
            /// Encryption trigger and helper paths and constants.
            /// </summary>
            public static class Encryption
            {
                /// <summary>
                /// Command name for the cryptsetup utility.
                /// </summary>
                public const string CryptSetup = "cryptsetup";

                /// <summary>
                /// Command name for the findmnt utility.
                /// </summary>
                public const string FindMnt = "findmnt";

                /// <summary>
                /// Parent directory for crypto devices.
                /// </summary>
                public const string MapperPath = "/dev/mapper";
            }

            /// <summary>
            /// HTTP server constants.
            /// </summary>
            public static class Http
            {
                /// <summary>
                /// HTTPS certificate path (Linux only, Windows uses the certstore).
                /// </summary>
                public const string CertificatePath = ConfigurationBasePath + "/https/valnovan-desktop.pfx";
            }

            /// <summary>
            /// Key storage constants
            /// </summary>
            public static class Rpc
            {
                /// <summary>
                /// Directory path to persistent key storage.
                /// </summary>
                public const string KeysPath = ConfigurationBasePath + "/keys";
            }

            /// <summary>
            /// TCP table constants.
            /// </summary>
            public static class Tcp
            {
                /// <summary>
                /// System file for parsing active tcp connections
                /// </summary>
                public const string TablePath = "/proc/net/tcp";
            }
        }

        /// Constants relevant to the continuous monitoring implementation
        public static class ContinuousMonitors
        {
            /// <summary>
            /// Duration in millis to wait between the start of each continuous monitor.
            /// This is an arbitrary amount we've selected to avoid automatic caching behavior due to kernel-level syscalls.
            /// </summary>
            public const int MonitorStartupStaggerIntervalMilliseconds = 2000;

            /// <summary>
            /// Duration between security agent collection checks
            /// </summary>
            public const int SecurityAgentPollingIntervalMilliseconds = 30_000;

            /// <summary>
            /// Duration between password collection checks
            /// </summary>
            public const int PasswordPollingIntervalMilliseconds = 30_000;

            /// <summary>
            /// Timer Interval (in Milliseconds) between encryption collection checks
            /// </summary>
            public const int EncryptionPollingTimerIntervalMilliseconds = 30_000;

            /// <summary>
            /// Duration between bluetooth device collection checks.
            /// </summary>
            public const int BluetoothDevicePollingIntervalMilliseconds = 10_000;


            /// <summary>
            /// Windows Server SecurityAgent configuration constants.
            /// </summary>
            public static class WindowsServerSecurityAgent
            {
                /// <summary>
                /// List of Servers which we do not want to Query because they could be resource intensive (or we know they need Admin Access)
                /// </summary>
                public static List<string> AgentIgnoreList => new List<string> { "cylance-protect" };
            }

            #region Windows

            /// <summary>
            /// Windows Desktop SecurityAgent configuration constants.
            /// </summary>
            public static class WindowsDesktopSecurityAgent
            {
                /// <summary>
                /// Namespace under provided WMI
                /// </summary>
                public const string WmiQueryScope = @"\\.\root\SecurityCenter2";

                /// <summary>
                /// WMI class under provided namespace 
                /// </summary>
                public const string WmiSecurityAgentClass = "AntiVirusProduct";
            }
            #endregion
        }

        /// <summary>
        /// Constants associated with handling unexpected 500 error responses from DESK.
        /// Clean-closes the application after 1 extra activation attempt.
        /// </summary>
        public static class CloseAppRetry
        {
            /// <summary>
            /// Time interval for close attempts
            /// </summary>
            public const long IntervalInMillis = 5000L;

            /// <summary>
            /// Maximum number of close retries.
            /// </summary>
            public const long MaximumRetries = 11L;
        }

        /// <summary>
        /// Constants associated with Crypto Service.
        /// </summary>
        public static class CryptoService
        {
            /// <summary>
            /// This is the name shown to users for the crypto service.
            /// </summary>
            public const string DisplayName = "Valnovan Crypto Service";
            /// <summary>
            /// This is the service name used to look up or control the service, and it is kept
            /// separate from the display name.
            /// </summary>
            public const string ServiceName = "ValnovanCryptoService";
            /// <summary>
            /// This is a relative folder name, and the doubled backslash produces a single path
            /// separator. It is joined under a base directory that is chosen elsewhere.
            /// </summary>
            public const string KeyStorageFolderName = "Valnovan\\Keys";
        }

        /// <summary>
        /// Constants associated with DesktopAuthenticator (ed25519 implementation).
        /// </summary>
        public static class DesktopAuthenticator
        {
            /// <summary>
            /// Where a request to set up Windows Hello came from.
            /// </summary>
            public enum RemediationSource
            {
                DeviceHealth,
                Disk,
                App,
                FromEnrollment,
                FromValnovanAuthent,
                ValnovanWindows,
                ValnovanMfa
            }

            /// <summary>
            /// Keypair Types
            /// </summary>
            public static class KeypairTypes
            {
                /// <summary>
                /// Hardware backed keypair stored in TPM
                /// </summary>
                public const string HardwareBacked = "hardware_backed";

                /// <summary>
                /// Software backed keypair stored in registry
                /// </summary>
                public const string SoftwareBacked = "software_backed";
            }

            /// <summary>
            /// MFA Response Types
            /// </summary>
            public static class MfaResponseTypes
            {
                /// <summary>
                /// Approve MFA response
                /// </summary>
                public const string Approve = "approve";

                /// <summary>
                /// Deny MFA response
                /// </summary>
                public const string Deny = "deny";
            }

            /// <summary>
            /// Timeout Values for RFC Dialogs in seconds
            /// </summary>
            public static class Timeouts
            {
                /// <summary>
                /// Wait time for users to receive feedback on MFA Confirm Dialog
                /// </summary>
                public const int MfaConfirmationCloseSeconds = 1;

                /// <summary>
                /// Wait time for the inactivity timer in RFC Account Linked Dialog
                /// </summary>
                public const int AccountLinkedInactivitySeconds = 60;

                /// <summary>
                /// Wait time for the inactivity timer in RFC Confirm Account Dialog
                /// </summary>
                public const int ConfirmAccountInactivitySeconds = 60;

                /// <summary>
                /// Wait time for the inactivity timer in RFC Windows Hello Dialog
                /// </summary>
                public const int ConfirmWindowsHelloInactivitySeconds = 60;

            }
        }

        /// <summary>
        /// Constants associated with Hardware and Software Encryption.
        /// </summary>
        public static class Encryption
        {
            /// <summary>
            /// Pattern for compkey filenames.
            /// Format is: compkey-<ENC_ALG> (e.g. compkey-RSA2048)
            /// </summary>
            public const string CompkeyFilenameFormat = "compkey-{0}";

            /// <summary>
            /// Pattern for software compkey directories and relative filenames.
            /// Format is: software-compkey-<ENC_ALG> (e.g. software-compkey-SECP512R1)
            /// </summary>
            public const string SoftwareCompkeyFilenameFormat = "software-compkey-{0}";
        }

        /// <summary>
        /// Constants associated with Sentry Error Reporting.
        /// </summary>
        public static class ErrorReporting
        {
            /// <summary>
            /// URL to the Sentry project.
            /// </summary>
            public const string SentryUrl = "https://<sentry-public-key>@<sentry-org-id>.ingest.us.sentry.io/<sentry-project-id>";

            /// <summary>
            /// Number of seconds to wait for Sentry events to queue before closing the DHA.
            /// </summary>
            public const int ShutdownTimeoutSeconds = 5;

            /// <summary>
            /// Environment for errors to be reported to.
            /// </summary>
            public const string Environment = "Release";
        }

        /// <summary>
        /// Constants associated with extending token health check results.
        /// </summary>
        public static class HealthCheckExtend
        {
            /// <summary>
            /// Time interval for retries
            /// </summary>
            public const long IntervalInMillis = 5000L;

            /// <summary>
            /// Maximum number of retries
            /// </summary>
            public const long MaximumAttempts = 11L;
        }

        /// <summary>
        /// Constants associated with key validation.
        /// </summary>
        public static class Keys
        {
            /// <summary>
            /// A valid standard key is a 20-character value containing 36 possible characters (upper case letters and integers).
            /// </summary>
            public const string ValidStandardKeyRegex = "^[A-Z0-9]{20}$";
        }

        /// <summary>
        /// Configuration values for the OS Update Service.
        /// </summary>
        public static class OsUpdates
        {
            /// <summary>
            /// Interval before we'll re-check for online updates (2 hours)
            /// </summary>
            public const long OnlineCheckIntervalInMillis = 2 * 60 * 60 * 1000;
        }

        /// <summary>
        /// Constants associated with TPM signing of HTTP payloads
        /// </summary>
        public static class PayloadSigning
        {
            /// <summary>
            /// A-key parameter name
            /// </summary>
            public const string AKeyParamName = "akey";
            /// <summary>
            /// U-key parameter name
            /// </summary>
            public const string UKeyParamName = "ukey";
            /// <summary>
            /// The maximum number of persisted TPM-compkeys to allow before destroying persisted keys.
            /// This is the ceiling value for the cap exceeded value that is configurable ;  see MaxNumPersistedTpmKeys for the configurable part.
            /// </summary>
            public const int MaxPersistedTpmKeysCap = 8;
            /// <summary>
            /// The maximum number of persisted TPM-compkeys to allow before destroying persisted keys.
            /// This is the default exceeded value ;  see MaxNumPersistedTpmKeys for the configurable part.
            /// </summary>
            public const int DefaultMaxPersistedTpmkeys = 4;
        }

        /// <summary>
        /// Constants associated with Process Detection
        /// </summary>
        public static class ProcessDetection
        {
            /// <summary>
            /// Browser label key in browser version sensor metadata
            /// </summary>
            public const string BrowserLabel = "browser_label";

            /// <summary>
            /// Browser version key in browser version sensor metadata
            /// </summary>
            public const string BrowserVersion = "browser_version";

            /// <summary>
            /// Browser process name in browser version sensor metadata
            /// </summary>
            public const string BrowserProcessName = "browser_process_name";

            /// <summary>
            /// Process filename in browser version sensor metadata
            /// </summary>
            public const string ProcessFileName = "process_file_name";

            /// <summary>
            /// Process owner in browser info sensor metadata
            /// </summary>
            public const string BrowserProcessOwner = "browser_process_owner";

            /// <summary>
            /// User sid of Process owner in browser info sensor metadata
            /// </summary>
            public const string BrowserProcessUserSid = "browser_process_user_sid";

            /// <summary>
            /// Timing of browser process owner look up in browser info sensor metadata
            /// </summary>
            public const string BrowserProcessLookupTiming = "browser_process_timing";

            /// <summary>
            /// Timing of browser process info owner look up in browser info sensor metadata. Also the total timing of Browser Info sensor.
            /// </summary>
            public const string BrowserProcessInfoLookupTiming = "browser_process_info_timing";

            /// <summary>
            /// Timing of browser process user sid look up in browser info sensor metadata
            /// </summary>
            public const string BrowserProcessUserSidTiming = "browser_process_user_sid_timing";
        }

        /// <summary>
        /// Registry contants, including both registry locations and key values.
        /// 
        /// To ensure compatibility with higher versions of Windows, this allows a maximum key length of 255 bytes as per
        /// https://docs.microsoft.com/en-us/windows/win32/sysinfo/registry-element-size-limits
        /// </summary>
        public static class Registry
        {
            /// <summary>
            /// This is the per-user subkey. LocalUsersCustomersSubkey is built from it, so renaming
            /// it also moves the customer data.
            /// </summary>
            public const string UserSubkey = @"SOFTWARE\Valnovan Device Health";
            /// <summary>
            /// This is the machine-wide subkey. AutoUpdater.LocalMachineRegistryPath and
            /// PersistedTpmKeysRegistryPath both hang under it.
            /// </summary>
            public const string LocalMachineSubkey = @"SOFTWARE\Valnovan\Valnovan Device Health";
            /// <summary>
            /// The full path is "SOFTWARE\Valnovan Device Health\Customers".
            /// </summary>
            public const string LocalUsersCustomersSubkey = UserSubkey + @"\Customers";

            /// <summary>
            /// The names from here down are registry value names, not subkeys. Their spelling must
            /// match the values that are already stored.
            /// </summary>
            public const string VerboseLogValueKey = "preferences_verbose_log";
            public const string VerboseLoggingEnabledKey = "verbose_logging_enabled";
            public const string PasswordCheckDisabledKey = "password_check_disabled";
            public const string DesktopSessionsDisabledKey = "desktop_sessions_disabled";
            public const string DesktopSessionsPreferenceVisibleKey = "desktop_sessions_preference_visible";
            public const string RemoteLogoutHostname = "remote_logout_hostname";
            /// <summary>
            /// This value holds the configurable TPM key limit.
            /// PayloadSigning.MaxPersistedTpmKeysCap sets its upper bound and
            /// DefaultMaxPersistedTpmkeys is the fallback.
            /// </summary>
            public const string MaxPersistedTpmKeys = "max_persisted_tpm_keys";
            public const string SsoUserEmail = "sso_user_entered_email";
            public const string VerboseBluetoothLoggingEnabledKey = "verbose_bluetooth_logging_enabled";

            /// <summary>
            /// This path and the enrollment paths below are locations the Windows platform defines,
            /// not keys this application creates.
            /// </summary>
            public const string IntuneIdSubkey = @"SOFTWARE\Microsoft\Provisioning\Diagnostics\AutoPilot\EstablishedCorrelations";
            public const string EnrollmentsSearch = @"SOFTWARE\Microsoft\Enrollments";
            /// <summary>
            /// Enrollment subkeys are filtered by this name before the MS DM Server subkey is read
            /// for EntDMID.
            /// </summary>
            public const string IntuneIdEnrollmentsSubkeyFilter = @"DMClient";
            public const string IntuneIdEnrollmentsSubkey = @"MS DM Server";
            public const string IntuneIdValueKey = @"EntDMID";
            /// <summary>
            /// This is an application preference value name. It is not part of the Windows
            /// enrollment paths above it.
            /// </summary>
            public const string IntunePreferEnrollmentsLocation = "intune_prefer_enrollments_location";

            /// <summary>
            /// This is a third-party agent key read for its guid value. The path is fixed by that
            /// agent, not by this application.
            /// </summary>
            public const string AmpGuidSubkey = @"SOFTWARE\Immunet Protect";
            public const string AmpGuidValueKey = @"guid";

            /// <summary>
            /// The device client id is read from this platform provisioning location.
            /// </summary>
            public const string WorkspaceOneSubkey = @"SOFTWARE\Microsoft\Provisioning\OMADM\MDMDeviceID";
            public const string WorkspaceOneClientIdValue = "DeviceClientId";

            public const string OnlineWindowsUpdatesEnabledKey = "online_windows_updates_checking";

            /// <summary>
            /// This is a value name only. Its key location is decided by the caller.
            /// </summary>
            public const string PerUserSaltKey = "Salt";

            /// <summary>
            /// The trailing backslash lets a service name be appended directly, after which
            /// ImagePath is read from that service's key.
            /// </summary>
            public const string ServicesRegistryPath = @"SYSTEM\CurrentControlSet\Services\";
            public const string ServicesRegistryValueName = "ImagePath";

            /// <summary>
            /// Registry key containing the state of persistable TPM keys.
            /// This key is under the LocalMachine subkey, and is thus machine-wide.
            /// </summary>
            public const string PersistedTpmKeysRegistryPath = LocalMachineSubkey + @"\PersistedTpmKeys";

            /// <summary>
            /// This is a third-party service key, and the agent id is read from its "AG" value.
            /// </summary>
            public const string CrowdstrikeAgentIdSubkey = @"System\CurrentControlSet\services\CSAgent\Sim";
            public const string CrowdstrikeAgentIdValue = @"AG";

            /// <summary>
            /// This is the platform location of the .NET Framework 4.x release value, which is read
            /// to judge the installed version.
            /// </summary>
            public const string NetFrameworkVersionSubkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            public const string NetFrameworkVersionValue = @"Release";

            /// <summary>
            /// The registry paths and value names related to the firewall application.
            /// </summary>
            public static class Firewall
            {
                /// <summary>
                /// Registry Path to Windows group policy instruction for Firewall. 
                /// This path is created and populated only if local administrator pushes group policy instruction.
                /// </summary>
                public const string GroupPolicyRoot = @"SOFTWARE\Policies\Microsoft";
                /// <summary>
                /// This equals GroupPolicyRoot followed by "\WindowsFirewall", written out in full.
                /// </summary>
                public const string GroupPolicySubkey = @"SOFTWARE\Policies\Microsoft\WindowsFirewall";

                /// <summary>
                /// Registry path to MDM firewall instruction.
                /// </summary>
                public const string SharedAccessFirewallRoot = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy";
                /// <summary>
                /// This equals SharedAccessFirewallRoot followed by "\Mdm".
                /// </summary>
                public const string MdmSubkey = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\Mdm";

                /// <summary>
                /// These profile names are the subkey names that appear under the group policy and
                /// MDM firewall roots.
                /// </summary>
                public const string StandardProfile = "StandardProfile";
                public const string PrivateProfile = "PrivateProfile";
                public const string PublicProfile = "PublicProfile";
                public const string DomainProfile = "DomainProfile";

                /// <summary>
                /// Registry paths for each network type specified group policy instructions.
                /// </summary>
                public const string GroupPolicyStandardProfile = @"SOFTWARE\Policies\Microsoft\WindowsFirewall\StandardProfile";
                /// <summary>
                /// Each profile path is the GroupPolicySubkey with one profile name appended, and
                /// the profile's EnableFirewall value is read there.
                /// </summary>
                public const string GroupPolicyPrivateProfile = @"SOFTWARE\Policies\Microsoft\WindowsFirewall\PrivateProfile";
                public const string GroupPolicyPublicProfile = @"SOFTWARE\Policies\Microsoft\WindowsFirewall\PublicProfile";
                public const string GroupPolicyDomainProfile = @"SOFTWARE\Policies\Microsoft\WindowsFirewall\DomainProfile";

                /// <summary>
                /// Registry paths for each network type specified MDM instructions.
                /// </summary>
                public const string MdmPrivateProfile = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\Mdm\StandardProfile";
                /// <summary>
                /// Each of these MDM paths is MdmSubkey with one profile name appended.
                /// </summary>
                public const string MdmPublicProfile = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\Mdm\PublicProfile";
                public const string MdmDomainProfile = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\Mdm\DomainProfile";

                /// <summary>
                /// Registry Key to firewall instruction enabled or not
                /// </summary>
                public const string EnabledValue = @"EnableFirewall";
            }
        }

        /// <summary>
        /// Constants associated with request validation.
        /// </summary>
        public static class RequestValidation
        {
            /// <summary>
            /// Header in each response from DESK that signifies what origin the request originated from
            /// </summary>
            public const string HttpOrigin = "http_origin";
        }

        /// <summary>
        /// Constants associated with retry requests across 
        /// </summary>
        public static class Retry
        {
            /// <summary>
            /// This emulates the Passport endpoint 'sensor_timeout' constants
            /// </summary>
            public static class HealthReport
            {
                /// <summary>
                /// Maximum number of retries to try for a security agents sensor
                /// </summary>
                public const int MaximumRetries = 2;

                /// <summary>
                /// Delay of 1 second between attempts
                /// </summary>
                public const int DelayInMillis = 1000;
            }

            /// <summary>
            /// One retry means at most two fetch attempts, with a 500 ms pause between them.
            /// </summary>
            public static class AgentDefinitions
            {
                /// <summary>
                /// Maximum number of retries for the agent definition fetch.
                /// Fetch should re-try once further to cover timeout issues.
                /// </summary>
                public const int MaximumRetries = 1;

                /// <summary>
                /// Delay of 500 milliseconds between attempts
                /// </summary>
                public const int DelayInMillis = 500;
            }
        }

        /// <summary>
        /// Constants associated with Wi-Fi network identification.
        /// </summary>
        public static class WiFi
        {
            /// <summary>
            /// Time in ms to wait before scanning for messages on first function call
            /// </summary>
            public const long InitialScanIntervalInMillis = 30 * 1000; //  30 seconds

            /// <summary>
            /// Duration in ms to wait between scans for boundary changes (15 mins)
            /// </summary>
            public const long ScanIntervalInMillis = 15 * 60 * 1000;

            /// <summary>
            /// Maximum number of visible networks to be included in Wi-Fi network fingerprint, in order of local Wi-Fi signal strength
            /// </summary>
            public const int MaxNetworksForFingerprint = 100;

            /// <summary>
            /// Maximum number of visible networks to be included in Wi-Fi network fingerprint, in order of local Wi-Fi signal strength
            /// </summary>
            public const int FingerprintSize = 100;

        }


    }
}

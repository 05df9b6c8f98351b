using System;
using System.ServiceProcess;
using ObmeLia.Logging;
using ObmeLia.Utilities;

namespace TrustedPeerMessageBrokerService
{
    /// <summary>
    /// Trusted Peer Message Broker Service entry-point class.
    /// </summary>
    abstract class Program
    {
        private static readonly ILog _logger = LogManager.GetLogger<Program>();

        /// <summary>
        /// Gets a value of whether this process is running as an CLI application.
        /// Running as a CLI application, rather than as a service, is supported for debugging purpose only.
        /// </summary>
        private static bool isRunningAsCommandLineApplication
        {
            get
            {
                // UserInteractive is true when launched from a console, so this chooses CLI versus
                // service startup.
                return Environment.UserInteractive;
            }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static void Main(string[] args)
        {
            // Enable logging for everything in this service
            LoggingUtilities.SetupLogging(_logger);

            // Ensure we are loading *only* from the system directory
            SecurityUtilities.EnforceSecureLoadLibraries(new Win32Wrapper());

            // Ensure we run as LocalSystem or with administrative rights
            SecurityUtilities.EnsureServiceIsRunningWithAdminRights();

            // Ensure we only start from within Program Files
            SecurityUtilities.EnsureServiceIsRunningFromProgramFiles();

            // Then check the certificate signing before continuing to do any work
            SecurityUtilities.EnsureServiceIsSignedByValnovanOrCalranex();

            // We need to allow any user to be able to query whether we are running or not to work with Device Health
            SecurityUtilities.SetCurrentProcessDACLToAllowLimitedDetailQueries();

            // Also allow read access to check identity when needed
            SecurityUtilities.SetCurrentTokenDACLToAllowIdentityQueries();

            // All checks above run before either path, so debugging runs get the same gates as the
            // service.
            if (isRunningAsCommandLineApplication)
            {
                // This path ends in FailFast before ServiceMain is created.
                StartAsCliApplication(args);
            }
            else
            {
                // ServiceBase.Run blocks until the SCM stops the service.
                StartAsService(args);
            }
        }

        /// <summary>
        /// Starts this process as a CLI application.
        /// Running as a CLI application, rather than as a service, is supported for debugging purpose only.
        /// </summary>
        private static void StartAsCliApplication(string[] args)
        {
            // Always terminates, so the two lines below never run.
            SecurityUtilities.OnlyAllowCliInDebug();

            var serviceMain = new ServiceMain();
            serviceMain.StartAndWaitForInput(args);
        }

        /// <summary>
        /// Starts this process as a service.
        /// </summary>
        private static void StartAsService(string[] args)
        {
            // Each SCM start creates a new ServiceMain whose constructor sets the service name.
            ServiceBase.Run(new ServiceBase[] { new ServiceMain() });
        }
    }
}

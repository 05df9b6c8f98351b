/*
 * Starts the agent process by setting up logging and then turning on error reporting only when the
 * registry setting enables it. It then makes a fixed sequence of process hardening calls and
 * finally picks a run mode. In an interactive session it runs the service in the console, and
 * otherwise it hands the service to the service control manager.
 */
using System;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using System.ServiceProcess;
// ReSharper disable AssignNullToNotNullAttribute
// ReSharper disable LocalizableElement

class Program
{
    readonly static ILog log = LogManager.GetLogger<Program>();

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main(string[] args)
    {
        LoggingUtilities.SetupLogging(log);

        if (RegistryUtilities.GetIsErrorReportingEnabled(new RegistryService()))
        {
            ErrorReportingUtilities.InitializeErrorReporting();
        }

        // These calls run in this order before the run mode is chosen, so both console and service
        // runs start only after all of them return.
        ProcessHardener.SetSafeDllSearchMode(new Win32Wrapper());
        ProcessHardener.CheckPrivilegesAndReport();
        ProcessHardener.EnforceProgramFilesCheck();
        ProcessHardener.VerifyValnovanOrCalranexSignature();
        ProcessHardener.GrantAuthenticatedUsersAccess();
        ProcessHardener.GrantTokenAccess();

        // Environment.UserInteractive is false when the service control manager launches the
        // process, which sends that case to ServiceBase.Run.
        if (_interactive)
        {
            Interactive(args);
        }
        else
        {
            Service(args);
        }
    }

    static void Interactive(string[] args)
    {
        // This call comes before the service object is created, so it runs first on the console
        // path.
        ProcessHardener.RefuseInteractiveRun();
        var service = new SecurityAgentService();
        service.RunAsConsole(args);
    }

    static void Service(string[] args)
    {
        ServiceBase[] ServicesToRun = new ServiceBase[] { new SecurityAgentService() };
        ServiceBase.Run(ServicesToRun);
    }

    /// <summary>returns whether running interactively or as a service</summary>
    static bool _interactive => Environment.UserInteractive;
}

/*
 * Entry point that sets the default culture, requires root and then builds and runs an ASP.NET
 * Core web host. Startup loads appsettings.json from the base directory, configures logging from
 * its LogConfiguration section and registers services, controllers and two hosted workers. It then
 * handles the TPM-clearing flag, which exits before any server starts. Kestrel listens on
 * localhost on the first free port of the HTTPS range, using a certificate file and TLS 1.2, and
 * on the first free port of the HTTP range. Any exception that reaches Main is logged and ends the
 * process with code 1.
 */
using ObmeLia.Configuration;
using ObmeLia.Extensions;
using ObmeLia.Logging;
using ObmeLia.Package;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.WiFi;
using LanteLor.Exceptions;
using LanteLor.Extensions;
using System.Globalization;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Net;
using System.Net.Sockets;
using LanteLor.Workers;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Configuration.Binder.SourceGeneration;

namespace LanteLor;

public class Program
{
    private static ILog _logger = LogManager.GetLogger<Program>();

    /// <summary>
    /// Makes sure that this process terminates with a set error code if this is not a normal exit.
    /// </summary>
    /// <param name="args"></param>
    public static void Main(string[] args)
    {
        try
        {
            // configure global state
            SetDefaultCulture();
            // Runs before startup so a non-root process exits before any configuration or port
            // probing.
            EnsureRoot();

            StartupApp(args);
        }
        catch (Exception e)
        {
            _logger.Error("A fatal error occurred. Exiting...", e);
            Environment.Exit(1);
        }
    }

    private static void StartupApp(string[] cliArgs)
    {
        // The only argument given to the host turns off config reloading; the command-line
        // arguments are not passed to the host.
        var builder = WebApplication.CreateBuilder(new[]{"hostBuilder:reloadConfigOnChange=false"});

        // Removes the default logging providers, leaving logging to LogManager.
        builder.Logging.ClearProviders();

        builder.Configuration.SetBasePath(AppContext.BaseDirectory);
        builder.Configuration.AddJsonFile("appsettings.json", optional: false, reloadOnChange: false);

        var logConfiguration = new LogConfiguration();
        // Bound and applied before the server is built, so later log output follows this
        // configuration; a missing section leaves a default LogConfiguration.
        builder.Configuration.GetSection("LogConfiguration").Bind_LogConfiguration(logConfiguration);
        LogManager.Configure(logConfiguration);

        // Add services to the container.
        builder.Services.RegisterServices()
            .AddHostedService<WiFiScannerWorker>()
            .AddHostedService<DhaPackageRemovalWorker>()
            .AddControllers();
        
        builder.Services.AddEndpointsApiExplorer();

        // Must come after service registration, because it resolves TPM services from this same
        // collection; when the flag is present the process exits here and the server never starts.
        HandleCommandLineArguments(cliArgs, builder.Services);

        builder.WebHost.ConfigureKestrel(ko =>
        {
            ko.ConfigureHttpsDefaults(ho =>
            {
                ho.SslProtocols = SslProtocols.Tls12;
            });

            // Port probing runs inside the Kestrel options callback.
            int port = GetFirstAvailablePort(Constants.HttpsListenerPortRange);
            _logger.Info($"Binding to https port {port}");

            try
            {
                // A CryptographicException while loading the certificate is logged and ends the
                // process with code 1.
                ko.ListenLocalhost(port, lo => lo.UseHttps("/etc/opt/valnovan/elvemex/https/elvemex.pfx"));
            }
            catch (CryptographicException e)
            {
                _logger.Error("Error loading HTTPS certificate", e);
                Environment.Exit(1);
            }

            port = GetFirstAvailablePort(Constants.HttpListenerPortRange);
            _logger.Info($"Binding to http port {port}");
            ko.ListenLocalhost(port);
        });

        WebApplication webApp = builder.Build();
        
        // Added before authorization and controller mapping, so request logging and body buffering
        // apply to every request.
        AddMiddleware(webApp);

        webApp.UseAuthorization();
        webApp.MapControllers();

        var applicationStopping = webApp.Lifetime.ApplicationStopping;
        applicationStopping.Register(() => _logger.Info("Stopping WebServer"));

        _logger.Info("Starting WebServer");
        webApp.Run();
    }

    /// <summary>
    /// Tries each port in list order by starting and stopping a loopback TcpListener and returns
    /// the first that starts; for ports 8000 and 8001 with 8000 busy, the failure is logged and
    /// 8001 is returned. The listener is stopped in finally, so the port is only known to be free
    /// at probe time. If every port fails, the range ends are named in a PortUnavailableException.
    /// </summary>
    private static int GetFirstAvailablePort(IList<int> portRange)
    {
        foreach (var port in portRange)
        {
            TcpListener? listener = null;
            try
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();

                return port;
            }
            catch (Exception cause)
            {
                _logger.Error($"Unable to open port {port}", cause);
            }
            finally
            {
                listener?.Stop();
            }
        }
        var startRange = portRange.First();
        var endRange = portRange.Last();
        throw new PortUnavailableException($"No ports available for binding in range {startRange} - {endRange}");
    }

    /// <summary>
    /// Sets the default culture to US English
    /// US English is required for invariant string conversions that require a culture info
    /// </summary>
    private static void SetDefaultCulture()
    {
        // DefaultThreadCurrentCulture applies to threads that have no culture set explicitly.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
    }

    /// <summary>
    /// Crash System.Environment.Exit if a super user is not running the program
    /// </summary>
    private static void EnsureRoot()
    {
        if (!PlatformDetection.IsSuperUser)
        {
            System.Console.Error.WriteLine("Error: must be run as root");
            Environment.Exit(1);
        }
    }

    private static void AddMiddleware(WebApplication webApp) {
        // Logs the method and URL of each request and adds a second log line once the response
        // completes.
        webApp.Use(async (context, next) =>
        {
            _logger.Debug($"Processing http request ({context.Request.Method}) [{context.Request.GetEncodedUrl()}]");
            context.Response.OnCompleted(() =>
            {
                _logger.Debug("Closing connection");
                return Task.CompletedTask;
            });

            await next.Invoke(context);
        });

        webApp.Use((context, next) =>
        {
            // Makes the request body seekable so AspRequestAdapter.LoadBody can rewind it.
            context.Request.EnableBuffering();

            return next.Invoke(context);
        });
    }

    private static void HandleCommandLineArguments(string[] args, IServiceCollection serviceCollection)
    {
        // Needs an exact argument match; the process exits with 0 on success and 1 on failure.
        if (args.Contains("--clear-persisted-tpm-keys"))
        {
            var success = ClearPersistedTpmKeys(serviceCollection);
            Environment.Exit(success ? 0 : 1);
        }
    }

    private static bool ClearPersistedTpmKeys(IServiceCollection serviceCollection)
    {
        // Builds a separate provider from the current registrations, because the host is not built
        // yet.
        var serviceProvider = serviceCollection.BuildServiceProvider();
        var tpmConnector = serviceProvider.GetRequiredService<ITpmConnector>();
        var tpmService = serviceProvider.GetRequiredService<ITpmService>();
        
        try
        {
            // With no TPM present, there is nothing to clear, and this counts as success.
            if (!tpmConnector.IsTpmAvailable())
            {
                _logger.Info("ClearPersistedTpmKeys: No TPM present; nothing to do");
                return true;
            }

            using var tpm = tpmConnector.Connect();
            tpmService.RemoveAllPersistedKeys(tpm);
            _logger.Info("ClearPersistedTpmKeys: Cleared persisted TPM keys");
            return true;
        }
        catch (Exception e)
        {
            _logger.Error("ClearPersistedTpmKeys: Error clearing persisted TPM keys", e);
            return false;
        }
    }
}

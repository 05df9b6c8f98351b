/*
 * Runs a HostedServiceAdapter as a generic-host background service: ExecuteAsync ties host
 * shutdown to the adapter's Stop, enables unhandled-exception logging and starts Start with the
 * wrapped command-line arguments on a thread-pool task, returning at once so the host does not
 * wait for Start.
 */
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Logging;
using Microsoft.Extensions.Hosting;

namespace ObmeLia.WindowsServices
{
    public class BackgroundServiceAdapter<TServiceBase> : BackgroundService
    where TServiceBase : HostedServiceAdapter
    {
        private readonly TServiceBase _serviceBase;
        private readonly string[] _args;
        private static readonly ILog _logger = LogManager.GetLogger<BackgroundServiceAdapter<TServiceBase>>();

        public BackgroundServiceAdapter(TServiceBase serviceBase, WrappedCliArgs wrappedArgs)
        {
            _serviceBase = serviceBase;
            _args = wrappedArgs.Args;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // If the token is already cancelled, Register calls Stop at once on this thread.
            stoppingToken.Register(_serviceBase.Stop);
            LoggingUtilities.SetupUnhandledExceptionLogging(_logger);
            _ = Task.Run(() =>
            {
                _serviceBase.Start(_args);
            }, stoppingToken);

            return Task.CompletedTask;
        }
    }

    public class WrappedCliArgs
    {
        public string[] Args { get { return _args; } }

        private readonly string[] _args;

        public WrappedCliArgs(string[] args)
        {
            _args = args;
        }
    }
}

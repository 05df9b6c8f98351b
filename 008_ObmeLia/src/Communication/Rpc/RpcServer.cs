using ObmeLia.Communication.Rpc.Handlers;
using ObmeLia.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ObmeLia.Communication.Rpc
{
    public class RpcServer
    {
        /// <summary>
        /// This is the longest Stop waits for serve tasks to finish after cancelling.
        /// </summary>
        private const int MaxTaskWaitTimeMillis = 5000;

        private static ILog _logger = LogManager.GetLogger<RpcServer>();

        /// <summary>
        /// RPC routes
        /// </summary>
        public IDictionary<string, IRpcHandler> Routes { get; private set; }

        /// <summary>
        /// Event signifying that the RpcServer successfully finished initialization and returned control to the caller
        /// </summary>
        public event Action OnInitializationComplete;

        /// <summary>
        /// Event signifying that the RpcServer has terminated and stopped listing at all connection endpoints
        /// </summary>
        public event Action OnTerminationComplete;

        private CancellationTokenSource _cancelTokenSource;
        private readonly IRpcConnectionFactory _rpcConnectionFactory;
        /// <summary>
        /// This list holds one task per route from Start until Stop clears it.
        /// </summary>
        private List<Task> _tasks;
        private bool _isRunning;
        private object _isRunningLock = new object();

        public RpcServer(IRpcConnectionFactory rpcConnectionFactory,
            CancellationTokenSource tokenSource,
            IDictionary<string, IRpcHandler> routes)
        {
            // All three arguments are required; a null throws before any field is set.
            _rpcConnectionFactory = rpcConnectionFactory ?? throw new ArgumentNullException(nameof(rpcConnectionFactory));
            _cancelTokenSource = tokenSource ?? throw new ArgumentNullException(nameof(tokenSource));
            // The dictionary is kept as passed, so entries added before Start are also served.
            Routes = routes ?? throw new ArgumentNullException(nameof(routes));
            _tasks = new List<Task>();
        }

        /// <summary>
        /// Starts serving on all RPC endpoints. Tasks are scheduled to listen on pipes and block until connections are received.
        /// </summary>
        public void Start()
        {
            _logger.Info("Starting RPC server...");

            // A source cancelled by an earlier Stop cannot be reset, so a fresh one is used for this run.
            if (_cancelTokenSource.IsCancellationRequested)
            {
                _cancelTokenSource = new CancellationTokenSource();
            }

            // Start serving on each Route. This is non blocking and returns control immediately after executing.
            // This is designed to provide clear error messaging in the event a pipe can't be created because of malformed security descriptors.
            foreach (KeyValuePair<string, IRpcHandler> route in Routes)
            {
                // The CLR captures a shared variable for each iterated item (in this case each route) PER closure capture. To address this we have to create
                // a local shared variable for each iteration, not just within the closure.
                // https://stackoverflow.com/questions/1028058/access-to-modified-closure-warning-and-foreach-loops
                var routeCopy = route;
                // Unwrap ensures that exceptions are properly propagated through wrapped task and that await works as expected https://stackoverflow.com/questions/20836958/await-task-from-task-factory-that-creates-tasks
                _tasks.Add(Task.Factory.StartNew(() => Serve(routeCopy.Key, routeCopy.Value), _cancelTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap());
            }

            // The flag is set after all tasks are queued, so a Stop that races with Start can
            // return early while the serve tasks keep running.
            _isRunning = true;
            OnInitializationComplete?.Invoke();

            _logger.Info("RPC server started");
        }

        public void Stop()
        {
            // The check and the reset share one lock, so when Stop is called more than once only
            // one call goes on to cancel and raise the termination event.
            lock (_isRunningLock)
            {
                if (!_isRunning)
                {
                    return;
                }
                _isRunning = false;
            }
            // A failure while stopping is logged and reported, not thrown, so _isRunning stays
            // false and a second Stop does nothing.
            try
            {
                _logger.Info("Stopping RpcServer...");
                // Cancelling ends any pending connection wait and each Serve loop, and completes
                // the timeout delays early.
                _cancelTokenSource.Cancel();

                // Try to wait for tasks to gracefully finish
                Task.WaitAll(_tasks.ToArray(), MaxTaskWaitTimeMillis);
                // Clearing happens whether or not WaitAll timed out, so tasks still running after
                // 5 seconds are no longer tracked.
                _tasks.Clear();

                OnTerminationComplete?.Invoke();
                _logger.Info("RpcServer stopped");
            }
            catch (Exception e)
            {
                _logger.ErrorAndReport("Error stopping RPC Server", e);
            }
        }

        /// <summary>
        /// Test seam to view _isRunning value
        /// </summary>
        internal bool IsRunning
        {
            get
            {
                bool result;
                // The read takes the same lock as Stop, so it sees the latest value written there.
                lock (_isRunningLock)
                {
                    result = _isRunning;
                }
                return result;
            }
        }

        /// <summary>
        /// Start the work to serve on an RPC endpoint and start waiting for incoming connections.
        /// </summary>
        /// <returns>Task that blocks forever</returns>
        protected virtual async Task Serve(string pipeName, IRpcHandler handler)
        {
            // One try covers the whole loop, so any error other than cancellation ends serving on
            // this endpoint for good.
            try
            {
                // Every route, pipe_health included, keeps accepting connections until the token
                // is cancelled: the pipe-health watchdog probes the same pipe again and again.
                var token = _cancelTokenSource.Token;
                while (!token.IsCancellationRequested)
                {
                    // Disposal closes the connection after each request, including one whose
                    // handler was abandoned on timeout.
                    using (IRpcConnection connection = await _rpcConnectionFactory.WaitForSecureConnectionAsync(pipeName, token))
                    {
                        _logger.Debug($"Received incoming connection on {pipeName}");
                        // On Windows this will also prompt for biometrics if the call is conditional access enabled and the user does not already have an active biometric session
                        await HandleWithTimeout(handler, connection, pipeName);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Ignored, this is a part of normal control flow
            }
            catch (Exception e)
            {
                // Errors are logged per endpoint, so one failing route does not stop the others.
                _logger.Error($"Error on {pipeName}", e);
            }
        }

        /// <summary>
        /// Handles an RPC request with a time bound according to the timeout assumptions of the the RPC client.
        /// If timeoutSecond elapse without handling being completed, the logic of this method stops waiting
        /// for handling to be completed.
        /// This suppresses, but doesn't prevent the timeouts told of ValnovanCredProvider having NO effect on command and control actions.
        /// However, this allows DHA to clean up and close connections to the pipe so future attempts to reconnect do not fail
        /// assuming that DHA isn't stuck in an inescapable state. If DHA does end up stuck, that will prevent all 
        /// future connections to the pipe from working (this may include the Valnovan App).
        /// </summary>
        /// <param name="handler">Hanlder for the incoming connection</param>
        /// <param name="connection">S connection (pipe, restricted pipe, TCP or unrestricted pipe) for the request</param>
        /// <param name="pipeName">Name of the pipe that the request came in on, used for logging timeout.
        ///                        If the incoming connection does not have a name, specify ""</param>
        protected async Task HandleWithTimeout(IRpcHandler handler, IRpcConnection connection, string pipeName)
        {
            var token = _cancelTokenSource.Token;
            // The handler starts before the delay exists, so the 30 second bound covers only the
            // handler's own running time.
            Task handleTask = handler.Handle(connection);

            // According to spec DHA sees a timeout of 60 seconds on all incoming connections. Wait 30 to ensure if there is an hand that
            // comms with the Valnovan Cloud comms fully complete due to the 60 second timeout.
            Task timeoutTask = Task.Delay(30000, token);

            // WhenAny never throws; a cancelled delay or a faulted handler is only seen through
            // the task it returns.
            Task completedTask = await Task.WhenAny(handleTask, timeoutTask);

            // On timeout the handler task is abandoned, not cancelled: it keeps running while the
            // using block in Serve disposes its connection.
            if (completedTask == timeoutTask)
            {
                // A cancelled token also completes the delay task, so a stop lands here too; the
                // warning is skipped because that is not a real timeout.
                if (!token.IsCancellationRequested)
                {
                    _logger.Warn($"Handler timed out on {pipeName}, will close connection");
                }
                // Consume any potential exceptions from the handler task and log if present,
                // if we don't do this the .Net task framework will trigger an unobserved task exception
                // and crash the process. Booooo.
                handleTask.ContinueWith(t => _logger.Debug("Abandoned handler on " + pipeName + " faulted after timeout: " + t.Exception?.Message),
                                       CancellationToken.None,
                                       TaskContinuationOptions.OnlyOnFaulted,
                                       TaskScheduler.Default);
            }
            else
            {
                // Wait on handler to ensure the pipe will not be closed before the handler is done
                await handleTask;
            }
        }

        // Protected methods and properties for testing
        protected CancellationTokenSource CancelTokenSource => _cancelTokenSource;
        protected IRpcConnectionFactory RpcConnectionFactory => _rpcConnectionFactory;
    }
}

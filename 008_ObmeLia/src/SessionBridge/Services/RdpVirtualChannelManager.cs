using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Logging;
using ObmeLia.SessionBridge.Events;
using ObmeLia.Utilities;
using Microsoft.Win32;
using Polly;
using Polly.Retry;

namespace ObmeLia.SessionBridge.Services
{
    /// <summary>
    /// Default <see cref="IRdpVirtualChannelManager"/>: opens the DVC channel when the remote session connects, retrying
    /// through the supplied resilience pipeline, and closes it on a remote disconnect or session logoff.
    /// </summary>
    public partial class RdpVirtualChannelManager : IRdpVirtualChannelManager, IDisposable
    {
        /// <summary>
        /// Shared by all instances of the manager; it only logs and holds no per-instance state.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger<RdpVirtualChannelManager>();

        private readonly IRdpVirtualChannelService _channelService;
        private readonly IWin32Wrapper _win32Wrapper;
        private readonly IMarshalWrapper _marshalWrapper;
        private readonly ResiliencePipeline<bool> _connectionRetryPipeline;

        /// <summary>
        /// Guards _state, _connectCts, _isDisposed and the session-switch handler field. It is
        /// never held across an await, and SetState takes it again, so callers must not call
        /// SetState while they hold it.
        /// </summary>
        private readonly object _stateLock = new object();
        /// <summary>
        /// Allows one connect or close sequence at a time, so a close cannot interleave with an
        /// open that is in flight. Acquired before _stateLock and never the other way round.
        /// </summary>
        private readonly SemaphoreSlim _connectGate = new SemaphoreSlim(1, 1);

        private RdpVirtualChannelManagerState _state;
        private CancellationTokenSource? _connectCts;
        private SessionSwitchEventHandler? _sessionSwitchHandler;
        private bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdpVirtualChannelManager"/> class.
        /// </summary>
        /// <param name="channelService">The underlying virtual-channel wire implementation.</param>
        /// <param name="resiliencePipelineProvider">
        /// Supplies the DVC open retry pipeline.
        /// </param>
        /// <param name="win32Wrapper">Win32 session interop (used to determine the current session type).</param>
        /// <param name="marshalWrapper">Marshalling interop used while querying session information.</param>
        public RdpVirtualChannelManager(
            IRdpVirtualChannelService channelService,
            IResiliencePipelineProvider resiliencePipelineProvider,
            IWin32Wrapper win32Wrapper,
            IMarshalWrapper marshalWrapper)
        {
            _channelService = channelService ?? throw new ArgumentNullException(nameof(channelService));
            _win32Wrapper = win32Wrapper ?? throw new ArgumentNullException(nameof(win32Wrapper));
            _marshalWrapper = marshalWrapper ?? throw new ArgumentNullException(nameof(marshalWrapper));

            if (resiliencePipelineProvider == null)
            {
                throw new ArgumentNullException(nameof(resiliencePipelineProvider));
            }

            // The pipeline's result decides the outcome. A false after retries are used up means
            // closed, and a thrown exception is also treated as closed.
            _connectionRetryPipeline = resiliencePipelineProvider.GetDvcConnectionPipeline();

            // Subscribed here rather than in Start, so channel events can reach the manager before
            // Start runs. Dispose removes both handlers.
            _channelService.ChannelError += OnChannelError;
            _channelService.ChannelDisconnected += OnChannelDisconnected;
        }

        /// <inheritdoc />
        public RdpVirtualChannelManagerState State
        {
            get
            {
                lock (_stateLock)
                {
                    return _state;
                }
            }
        }

        /// <inheritdoc />
        public bool IsConnected => State == RdpVirtualChannelManagerState.Open;

        /// <inheritdoc />
        public void Start()
        {
            lock (_stateLock)
            {
                ThrowIfDisposed();

                // The delegate is kept in a field so Dispose can detach the same instance. Calling
                // Start twice replaces the field and leaves the first subscription attached.
                _sessionSwitchHandler = HandleSessionSwitch;
                SystemEvents.SessionSwitch += _sessionSwitchHandler;
            }

            // Both checks call WTS outside the lock. A query that fails counts as "not remote" or
            // "not active", and the manager then waits for a RemoteConnect event.
            if (IsRemoteSession() && IsSessionActive())
            {
                // Not awaited, so Start returns before the channel opens. A failure ends up only
                // in the log through FireAndForget.
                FireAndForget(OnRemoteConnect(), "Error opening the DVC channel during startup");
            }
            else
            {
                _logger.Debug("Current session is not an actively connected remote session; DVC channel manager remains closed until a RemoteConnect event");
            }
        }

        /// <summary>
        /// Session-switch handler wired to <see cref="SystemEvents.SessionSwitch"/>. Only remote connect, remote
        /// disconnect and session logoff are acted upon; everything else is ignored.
        /// </summary>
        internal void HandleSessionSwitch(object sender, SessionSwitchEventArgs args)
        {
            switch (args.Reason)
            {
                case SessionSwitchReason.RemoteConnect:
                    // Each handler runs fire-and-forget because SystemEvents raises this event on
                    // its own thread and must not be blocked by retries.
                    FireAndForget(OnRemoteConnect(), "Error opening the DVC channel after a remote connect");
                    break;
                case SessionSwitchReason.RemoteDisconnect:
                    FireAndForget(OnRemoteDisconnect(), "Error closing the DVC channel after a remote disconnect");
                    break;
                case SessionSwitchReason.SessionLogoff:
                    FireAndForget(OnSessionLogoff(), "Error closing the DVC channel after a session logoff");
                    break;
                default:
                    // Console/remote-control/lock/unlock/logon events carry no channel-lifecycle meaning here.
                    break;
            }
        }

        /// <summary>
        /// Runs on a remote connect: supersedes any in-flight connect attempt, then (re)opens the channel.
        /// </summary>
        public async Task OnRemoteConnect()
        {
            lock (_stateLock)
            {
                ThrowIfDisposed();
            }

            // This cancels outside the gate so that a retry loop holding the gate stops early.
            // Without it, the new connect would wait for the whole old retry run to finish.
            CancelCurrentAttempt();
            await RunGatedReconnectSequenceAsync(
                () => true,
                "New RDP client connected");
        }

        /// <summary>
        /// Runs on a remote disconnect: closes the channel and abandons any in-flight retry loop.
        /// </summary>
        public async Task OnRemoteDisconnect()
        {
            await CloseChannelForAsync("Remote session disconnected");
        }

        /// <summary>
        /// Runs on a session logoff: closes the channel before the session goes away.
        /// </summary>
        public async Task OnSessionLogoff()
        {
            await CloseChannelForAsync("Session logoff");
        }

        /// <inheritdoc />
        public void OnChannelError(object sender, ChannelErrorEventArgs args)
        {
            // Channel errors are treated as non-fatal; the state is left unchanged.
            _logger.Warn("DVC channel reported a non-fatal error; channel remains open: " + args?.Message);
        }

        /// <inheritdoc />
        public void OnChannelDisconnected(object sender, ChannelErrorEventArgs args)
        {
            // Reconnect only when the channel was considered open.
            _logger.Warn("DVC channel disconnected: " + args?.Message, args?.Exception);
            // The eligibility check runs inside the gate under _stateLock. A drop that arrives
            // after a close, or while the manager is opening or retrying, is skipped and does not
            // start a reconnect.
            FireAndForget(
                RunGatedReconnectSequenceAsync(
                    () => _state == RdpVirtualChannelManagerState.Open,
                    "DVC channel disconnected: " + args?.Message),
                "Error reconnecting the DVC channel after a disconnect");
        }

        /// <summary>
        /// Observes a fire-and-forget task so exceptions are logged instead of being swallowed.
        /// </summary>
        /// <param name="task">The task to observe.</param>
        /// <param name="failureMessage">A short description of what the task was doing, used in the log entry on failure.</param>
        private static void FireAndForget(Task task, string failureMessage)
        {
            // OnlyOnFaulted means a canceled task or one that completes normally logs nothing. The
            // discard only silences the unobserved-task warning.
            _ = task.ContinueWith(
                t => _logger.Error($"{failureMessage}: {t.Exception?.GetBaseException().Message}", t.Exception),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted,
                TaskScheduler.Default);
        }
    }
}

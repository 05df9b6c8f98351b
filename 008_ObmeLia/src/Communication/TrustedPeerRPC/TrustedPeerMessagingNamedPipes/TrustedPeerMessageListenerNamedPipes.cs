/*
 * Accepts named pipe clients and returns a connection only for those whose process passes a
 * signature check. Start must run before Accept, since it creates the cancellation source that the
 * pipe wait uses and that Cancel trips. Accept waits on the endpoint's pipe name and security,
 * gets the client's process id from the raw pipe handle, and validates that process. If either
 * step throws, the pipe is disposed before the exception leaves Accept.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Logging;

namespace ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessagingNamedPipes
{
	public class TrustedPeerMessageListenerNamedPipes : ITrustedPeerMessagingListener
	{
		private readonly TrustedPeerEndpointNameNamedPipes _endpoint;
		private readonly IWin32Wrapper _win32Wrapper;
		private readonly IProcessService _processService;
		private readonly IAuthenticodeCertificateService _authenticodeCertificateService;
		private readonly ISerializeService _serializeService;

		/// <summary>
		/// Null until Start; after Cancel, Accept refuses calls until Start installs a new source.
		/// </summary>
		private CancellationTokenSource _cts;
		private static readonly ILog Logger = LogManager.GetLogger<TrustedPeerMessageListenerNamedPipes>();

		public TrustedPeerMessageListenerNamedPipes(
				TrustedPeerEndpointNameNamedPipes          trustedPeerEndpointNameNamedPipes,
				IWin32Wrapper                              win32Wrapper,
				IProcessService                            processService,
				IAuthenticodeCertificateService            authenticodeCertificateService,
				ISerializeService                          serializeService)
		{
			_endpoint = trustedPeerEndpointNameNamedPipes;
			_win32Wrapper = win32Wrapper;
			_processService = processService;
			_authenticodeCertificateService = authenticodeCertificateService;
			_serializeService = serializeService;
		}

		public void Start()
		{
			_cts = new CancellationTokenSource();
		}

		public async Task<TrustedPeerMessagingConnection> Accept()
		{
			if (_cts == null)
			{
				throw new InvalidOperationException("Attempted to Accept before starting");
			}

			if (_cts.IsCancellationRequested)
			{
				throw new InvalidOperationException("Attempted to Accept after cancelling");
			}

			var factory = new NamedPipeConnectionFactory();
			// The token is passed in so Cancel can end a pending wait.
			var pipeconn = await factory.WaitForPipeConnectionAsync(_endpoint.PipeName, _cts.Token, _endpoint.PipeSecurity);
			var connection = new TrustedPeerMessagingConnectionNamedPipes(pipeconn, _serializeService);
			// Stays false on every throwing path, so the finally block disposes the pipe; it turns
			// true only just before the return.
			var accept = false;
			try
			{
				long processId;

				// A client whose process id can't be read is rejected, because its signature can't
				// be checked.
				if (!_win32Wrapper.GetNamedPipeClientProcessId(pipeconn.GetRawHandle(), out processId))
				{
					throw new UnauthorizedAccessException("Incoming client connection to " + _endpoint.DisplayName() +
					                                      " not allowed due to inability to validate signature");
				}

				// Only if this returns normally is the connection marked accepted.
				factory.ValidateConnectionSignedByValnovanOrCalranex((int)processId,
					_endpoint.DisplayName(), _processService, _authenticodeCertificateService, Logger);
				accept = true;
				return connection;
			}
			finally
			{
				if (!accept)
				{
					pipeconn?.Dispose();
				}
			}
		}

		public void Cancel()
		{
			_cts.Cancel();
		}
	}
}

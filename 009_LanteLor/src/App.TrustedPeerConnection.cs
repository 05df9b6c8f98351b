/*
 * Opens the app's RPC link to a privileged message broker over a named pipe and reopens it when
 * the user returns to the Windows session. Setup builds the pipe endpoint, creates the RPC
 * connection only if none exists and subscribes to session-switch events before the first connect.
 * The event handler then reuses the same endpoint and connection fields, so both must be set
 * before it can fire.
 */
using ObmeLia.Communication;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Communication.TrustedPeerRPC;
using ObmeLia.Communication.TrustedPeerRPC.Handlers;
using ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessagingNamedPipes;
using Microsoft.Win32;
using Microsoft.Shell;
using Polly;
using Polly.Timeout;
using Polly.Wrap;
using System;

using System.Windows;
using System.Security.Principal;
using Redux;
using System.Reflection.Emit;

namespace LanteLor
{
    public partial class App : Application, ISingleInstanceApp,IUriHandler
    {
        private async void SetupTrustedPeerMessageBrokerConnection()
        {
            // The endpoint is rebuilt on every setup call: local authenticated users get
            // read/write access with multiple connections, and the pipe server must pass identity
            // validation as a privileged service.
            _defaultEndpoint = new TrustedPeerEndpointNameNamedPipes(Apps.Client.RPCEndpointPipeName,
                    NamedPipeSecurityRule.LocalReadWriteAuthUsersMultipleConnections,
                    DllImportWrapper,
                    ProcessService,
                    AuthenticodeCertificateService,
                    SerializeService,
                    PipeServerRequirement.PrivilegedService(new PipeServerIdentityValidator(ProcessService, DllImportWrapper)));
            // An existing connection object is kept, so repeat setups reuse it.
            if(_rpcConnection == null)
            {
                _rpcConnection = new RPCConnection(
                        DeviceHealthReporter,
                        RpcClientService,
                        SerializeService,
                        JwtService
                    );
            }
            // Subscribing after both fields are assigned means the handler never sees them null,
            // and it comes before the await so session changes during the first connect are still
            // caught.
            Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(HandleSessionSwitch);
            await _rpcConnection.Connect(_defaultEndpoint);
        }

        /// <summary>
        /// Back in the session, the message broker connection is made again if it is down
        /// (Connect keeps a live one).
        /// </summary>
        private async void HandleSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Lock, logoff and disconnect reasons fall through and do nothing.
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLogon:
                case SessionSwitchReason.SessionUnlock:
                case SessionSwitchReason.ConsoleConnect:
                case SessionSwitchReason.RemoteConnect:
                    await _rpcConnection.Connect(_defaultEndpoint);
                    break;
            }
        }
    }
}

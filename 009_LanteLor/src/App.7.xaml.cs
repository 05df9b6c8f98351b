using LanteLor.About;
using LanteLor.Common;
using LanteLor.Dashboard;
using LanteLor.Dashboard.ViewModels;
using LanteLor.Log;
using LanteLor.Log.ViewModels;
using LanteLor.ProblemReporting;
using LanteLor.ProblemReporting.ViewModels;
using LanteLor.Settings;
using LanteLor.Settings.ViewModels;
using ObmeLia.Communication;
using ObmeLia.Communication.NamedPipes;
using ObmeLia.Communication.TrustedPeerRPC;
using ObmeLia.Communication.TrustedPeerRPC.Handlers;
using ObmeLia.Communication.TrustedPeerRPC.TrustedPeerMessagingNamedPipes;
using ObmeLia.DesktopAPI;
using ObmeLia.Diagnostics;
using Microsoft.Win32;
using Microsoft.Shell;
using Polly;
using Polly.Timeout;
using Polly.Wrap;
using System;

using ObmeLia.Community;
using System.Windows;
using System.Security.Principal;
using Redux;
using ObmeLia.Services.Interfaces;
using System.Reflection.Emit;
using ObmeLia.DesktopAPI.Models;

namespace LanteLor
{
    public partial class App : Application, ISingleInstanceApp,IUriHandler
    {        private async void ConnectToRPCServer()
        {
            _defaultEndpoint = new TrustedPeerEndpointNameNamedPipes(Apps.ClientRPCEndpointPipeName,
                    NamedPipeSecurityRule.LocalReadWriteAuthUsersMultipleConnections,
                    DllImportWrapper,
                    ProcessService,
                    AuthenticodeCertificateService,
                    SerializeService,
                    PipeServerRequirement.PrivilegedService(new PipeServerIdentityValidator(ProcessService, DllImportWrapper)));
            if(_rpcConnection == null)
            {
                _rpcConnection = new RPCConnection(
                        DeviceHealthReporter,
                        RpcClientService,
                        SerializeService,
                        JwtService
                    );
            }
            Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(HandleSessionSwitch);
            await _rpcConnection.Connect(_defaultEndpoint);
        }
    }
}

/*
 * Server-only variant of NamedPipeService that passes ListenOnly and a required PipeSecurity to
 * the base and refuses to act as a client. A null pipeSecurity throws ArgumentNullException before
 * the base constructor runs, because the throw expression is evaluated as a constructor argument.
 */
using System;
using System.IO.Pipes;
using System.Threading.Tasks;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;

namespace ObmeLia.Communication.NamedPipes
{
    public class NamedPipeServerService : NamedPipeService
    {
        public NamedPipeServerService(INamedPipeConnectionFactory connectionFactory, IAuthenticodeCertificateService authenticodeService,
                                   IFilesystemService filesystemService, IProcessInfoService processInfoService, 
                                   IProcessService processService, ISystemService systemService, IWin32Wrapper win32Wrapper, 
                                   PipeSecurity pipeSecurity)
            : base(connectionFactory, authenticodeService, filesystemService, processInfoService, processService, systemService, win32Wrapper,
                   PipeServerRequirement.ListenOnly, pipeSecurity ?? throw new ArgumentNullException(nameof(pipeSecurity)))
        {
        }

        /// <summary>
        /// Every outbound connection attempt fails here, so code that must dial a server has to use
        /// a client service instead.
        /// </summary>
        public override Task<INamedPipeConnection> SecureConnectAsync(string pipeName)
        {
            throw new NotSupportedException("NamedPipeServerService cannot connect to a server; use NamedPipeClientService");
        }
    }
}

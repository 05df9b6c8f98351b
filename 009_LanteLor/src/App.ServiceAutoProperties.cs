/*
 * Declares one part of the partial App class: a set of auto-properties through which other code
 * reads service objects held by the application. Each property has a public getter and a private
 * setter, so only code inside App, in any of its partial parts, can assign them. Until assigned,
 * each holds its type's default value.
 */
namespace LanteLor
{
    using System.IO.Pipes;
    using System.Security.Cryptography;
    using System.Windows;
    using System.Windows.Threading;
    using LanteLor.Utilities.Services;
    using ObmeLia.Utilities.Services.Bluetooth;
    using ObmeLia.Utilities.Services.Certificates;
    using ObmeLia.Communication;
    using ObmeLia.Communication.RouteOptions;
    using ObmeLia.DesktopAuthenticator.Services;
    using ObmeLia.Utilities;
    using ObmeLia.Utilities.Services;
    using Microsoft.Shell;
    using Microsoft.Win32;
    using Polly;

    public partial class App : Application, ISingleInstanceApp, IUriHandler
    {
        /// <summary>
        /// Nothing in these declarations assigns a value, so reading a property before App sets it
        /// yields that default.
        /// </summary>
        public IAllowedAKeyService AllowedAKeyService { get; private set; }

        public IAuthenticodeCertificateService AuthenticodeCertificateService { get; private set; }

        public IConnectionService ConnectionService { get; private set; }

        public IHashingService HashingService { get; private set; }

        public IProcessInfoService ProcessInfoService { get; private set; }

        public IRpcClientService RpcClientService { get; private set; }

        public IAutoUpdaterStateService AutoUpdaterStateService { get; private set; }

        public IAppIsLatestVersionService AppIsLatestVersionService { get; private set; }

        public IFileSignatureVerifier FileSignatureVerifier { get; private set; }

        public IFileSignatureCatalogLocator FileSignatureCatalogLocator { get; private set; }

        public ITpmConnector TpmConnector { get; private set; }

        public IBluetoothStatusService BluetoothStatusService { get; private set; }

        public IBluetoothDataExchangeService BluetoothDataExchangeService { get; private set; }

        /// <summary>
        /// The property name SessionLogoutService differs from its type
        /// ISessionLogoutActionService, so references to it use the property name.
        /// </summary>
        public ISessionLogoutActionService SessionLogoutService { get; private set; }

        public ISessionLogoutStorageService SessionLogoutStorageService { get; private set; }

        public IDesktopAuthenticatorService DesktopAuthenticatorService { get; private set; }

        public ILocalDataService LocalDataService { get; private set; }

        public IKeyCredentialService KeyCredentialService { get; private set; }

        public IEndpointHealthAvailabilityService EndpointHealthAvailabilityService { get; private set; }

        /// <summary>
        /// Unlike the others, this property is typed as the concrete RateLimitEnforcement rather
        /// than an interface type.
        /// </summary>
        public RateLimitEnforcement RateLimitEnforcement { get; private set; }
    }
}

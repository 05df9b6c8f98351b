/*
 * Holds one reference per service interface on the application object and exposes each through a
 * public property with a private setter, so any code holding App can read the shared services
 * while only App's own members can assign them. Each property passes straight through to its
 * backing field, with no checks, caching or lazy creation. None of the fields has an initializer,
 * so each reads as null until App assigns it. Callers must therefore only use a property after
 * that assignment has happened.
 */
using System.Windows;
using System.Windows.Threading;
using ObmeLia.Communication;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Web.Services;
using Microsoft.Shell;

namespace LanteLor
{
    public partial class App : ISingleInstanceApp, IUriHandler
    {
        /// <summary>
        /// This field has a reference type and no initializer, so it starts as null, and every
        /// field below behaves the same way.
        /// </summary>
        private IRegistryService _registryService;

        /// <summary>
        /// Only code inside App can call the private setter, while outside callers get the getter
        /// alone. Nothing stops App from assigning it again later, so anyone holding an earlier
        /// reference may keep an older instance.
        /// </summary>
        public IRegistryService RegistryService
        {
            get => _registryService;
            private set => _registryService = value;
        }

        private ILogLevelManager _logLevelManager;

        public ILogLevelManager LogLevelManager
        {
            get => _logLevelManager;
            private set => _logLevelManager = value;
        }

        private IResourcesService _resourcesService;

        public IResourcesService ResourcesService
        {
            get => _resourcesService;
            private set => _resourcesService = value;
        }

        private IWmiService _wmiService;

        public IWmiService WmiService
        {
            get => _wmiService;
            private set => _wmiService = value;
        }

        private IFileService _fileService;

        public IFileService FileService
        {
            get => _fileService;
            private set => _fileService = value;
        }

        private IFilesystemService _filesystemService;

        public IFilesystemService FilesystemService
        {
            get => _filesystemService;
            private set => _filesystemService = value;
        }

        private ISystemService _systemService;

        public ISystemService SystemService
        {
            get => _systemService;
            private set => _systemService = value;
        }

        /// <summary>
        /// The interface is written with its full namespace because no using directive for
        /// ObmeLia.Firewall appears above.
        /// </summary>
        private ObmeLia.Firewall.IFirewallManager _firewallManager;

        public ObmeLia.Firewall.IFirewallManager FirewallManager
        {
            get => _firewallManager;
            private set => _firewallManager = value;
        }

        private IPackageService _packageService;

        public IPackageService PackageService
        {
            get => _packageService;
            private set => _packageService = value;
        }

        private IProcessService _processService;

        public IProcessService ProcessService
        {
            get => _processService;
            private set => _processService = value;
        }

        private ITimeService _timeService;

        public ITimeService TimeService
        {
            get => _timeService;
            private set => _timeService = value;
        }

        private ISerializeService _serializeService;

        public ISerializeService SerializeService
        {
            get => _serializeService;
            private set => _serializeService = value;
        }

        private IJwtService _jwtService;

        public IJwtService JwtService
        {
            get => _jwtService;
            private set => _jwtService = value;
        }

        private IUserService _userService;

        public IUserService UserService
        {
            get => _userService;
            private set => _userService = value;
        }

        private IPasswordService _passwordService;

        public IPasswordService PasswordService
        {
            get => _passwordService;
            private set => _passwordService = value;
        }

        /// <summary>
        /// The field and property are named after DllImport, but their type is IWin32Wrapper, so
        /// trace uses by the type as well as by the name.
        /// </summary>
        private IWin32Wrapper _dllImportWrapper;

        public IWin32Wrapper DllImportWrapper
        {
            get => _dllImportWrapper;
            private set => _dllImportWrapper = value;
        }

        private IMarshalWrapper _marshalWrapper;

        public IMarshalWrapper MarshalWrapper
        {
            get => _marshalWrapper;
            private set => _marshalWrapper = value;
        }

        private ISignedCmsService _signedCmsService;

        public ISignedCmsService SignedCmsService
        {
            get => _signedCmsService;
            private set => _signedCmsService = value;
        }

        private IServerCertificateService _serverCertificateService;

        public IServerCertificateService ServerCertificateService
        {
            get => _serverCertificateService;
            private set => _serverCertificateService = value;
        }

        /// <summary>
        /// Like the others, this getter returns whatever was last assigned, or null if nothing has
        /// been, and it never throws.
        /// </summary>
        private IConfigurationService _configurationService;

        public IConfigurationService ConfigurationService
        {
            get => _configurationService;
            private set => _configurationService = value;
        }
    }
}

using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using WelsaTra.Utilities.Services;

/// <summary>
/// The start-up registration of the service: makes sure the folder of its key store exists before
/// the first route stores a key.
/// </summary>
public class RegistrationHandler
{
    private static readonly ILog Logger = LogManager.GetLogger<RegistrationHandler>();

    private readonly IFilesystemService _filesystemService;

    /// <summary>
    /// The registration service and the store are not needed: the keys themselves are made by the
    /// routes, on request.
    /// </summary>
    public RegistrationHandler(IRegistrationService registrationService, IKeyStorageService stateStore, IFilesystemService filesystemService)
    {
        _filesystemService = filesystemService;
    }

    public void PerformInitializationRegistration(string storagePath)
    {
        if (!_filesystemService.DirectoryExists(storagePath))
        {
            _filesystemService.CreateDirectory(storagePath);
            Logger.Info("Created the key storage folder " + storagePath);
        }
    }
}

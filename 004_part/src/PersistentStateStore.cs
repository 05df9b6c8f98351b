using System.Collections.Generic;
using ObmeLia.Logging;
using WelsaTra.Utilities.Services;

/// <summary>
/// The service's key store: keeps the keys in the given store and logs what is written and
/// removed (names only, redacted).
/// </summary>
public class PersistentStateStore : IKeyStorageService
{
    private readonly IKeyStorageService _store;
    private readonly ILog _logger;

    public PersistentStateStore(IKeyStorageService store, ILog logger)
    {
        _store = store;
        _logger = logger;
    }

    public void StoreKey(string name, byte[] bytes)
    {
        _logger.Debug("Storing key " + LoggingUtilities.Redact(name));
        _store.StoreKey(name, bytes);
    }

    public byte[] RetrieveKey(string name) => _store.RetrieveKey(name);

    public void DeleteKeys(IEnumerable<string> names)
    {
        _logger.Debug("Deleting keys " + string.Join(", ", names.Select(LoggingUtilities.Redact)));
        _store.DeleteKeys(names);
    }

    public byte[] TryRetrieveKey(string name) => _store.TryRetrieveKey(name);

    public bool KeyExists(string name) => _store.KeyExists(name);
}

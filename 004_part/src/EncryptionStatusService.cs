/*
 * Caches the encryption status in the Redux store: GetEncryptionStatus reads it from store state
 * and, when absent, asks the wrapped service and dispatches the result for later calls.
 */
using System;
using System.Threading.Tasks;
using Redux;
using ObmeLia.Health;
using ObmeLia.Utilities.Services;

public class EncryptionStatusService : IEncryptionStateService
{
    private readonly IStore<AppState> _store;
    private readonly IEncryptionStateService _service;

    public EncryptionStatusService(
        IStore<AppState> store,
        IEncryptionStateService service)
    {
        _store = store;
        _service = service;
    }

    public async Task<EncryptionStatus> GetEncryptionStatus()
    {
        EncryptionStatus status;
        var maybeState = _store.GetState();
        if (maybeState != null && maybeState.State != null)
        {
            status = maybeState.State.Status;
        }
        else
        {
            status = null;
        }

        // A null result is dispatched too, so the next call asks the wrapped service again.
        if (status == null)
        {
            status = await _service.GetEncryptionStatus();
            _store.Dispatch(new EncryptionStatusChangedAction(status));
        }
        return status;
    }

}

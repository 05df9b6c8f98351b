/*
 * Exposes the version of an available update held in the Redux store's AvailableUpdateState,
 * reading the current state on every call.
 */
using System;
using ObmeLia.Utilities.Services;
using Redux;
using LanteLor.State;

namespace LanteLor.Utilities.Services
{
    public class AvailableAppUpdateService : IAvailableAppUpdateService
    {
        private readonly IStore<AppState> _store;

        public AvailableAppUpdateService(IStore<AppState> store)
        {
            _store = store;
        }

        public Version GetUpdateVersion()
        {
            return _store.GetState().AvailableUpdateState.Version;
        }
    }
}

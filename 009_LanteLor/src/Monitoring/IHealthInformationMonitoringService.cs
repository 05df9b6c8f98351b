/*
 * Extends the health information service with disposal, two state-initialized flags and an
 * asynchronous call that populates persistent state.
 */
using System;
using System.Threading.Tasks;
using ObmeLia.Health;

namespace LanteLor.Monitoring
{
    public interface IHealthInformationMonitoringService : IHealthInformationService, IDisposable
    {
        bool IsStateInitializedForHeartbeat { get; }

        bool IsStateInitialized { get; }

        Task PopulatePersistentState();
    }
}

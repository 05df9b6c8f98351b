using System;
using System.Threading.Tasks;

namespace ObmeLia.Monitoring;

/// <summary>
/// Interface for continuous monitoring classes that can be started and stopped
/// Designed to support dependency injection scenarios
/// </summary>
public interface IContinuousMonitor : IDisposable
{
    /// <summary>
    /// Starts the continuous monitoring processes
    /// </summary>
    Task Start();
}

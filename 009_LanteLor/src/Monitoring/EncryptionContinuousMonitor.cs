/*
 * Polls the encryption service on a fixed interval and keeps the store's encryption status in sync
 * with it. Each poll compares the fresh result with the status in the store's
 * ContinuousHealthState and dispatches a change action only when they differ, through the injected
 * dispatcher delegate.
 */
using System;
using System.Threading.Tasks;

using LanteLor.Apps;
using LanteLor.Delegates;
using LanteLor.State;
using LanteLor.State.Actions;

using ObmeLia.Health;
using ObmeLia.Logging;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;

using Redux;

namespace LanteLor.Monitoring
{
  public class EncryptionContinuousMonitor : ContinuousMonitorPoller
  {
    private static readonly ILog log = LogManager.GetLogger<EncryptionContinuousMonitor>();
    private readonly IEncryptionStateService encryptionStateService;
    private readonly LanteLor.Delegates.DispatcherInvoke<IAction> dispatcherInvoke;
    private readonly IStore<LanteLor.State.AppState> store;

    protected override string MonitorName => "EncryptionContinuousMonitor";

    /// <summary>
    /// The interval 30000 is passed to the base poller; the timer is optional and is handed to the
    /// base unchanged.
    /// </summary>
    public EncryptionContinuousMonitor(IEncryptionStateService encryptionStateService, IStore<LanteLor.State.AppState> store, LanteLor.Delegates.DispatcherInvoke<IAction> dispatcherInvoke, ITimer timer = null)
      : base(EncryptionContinuousMonitor.log, 30000, timer)
    {
      this.encryptionStateService = encryptionStateService;
      this.store = store;
      this.dispatcherInvoke = dispatcherInvoke;
    }

    /// <summary>
    /// Resets the stored status by dispatching a null status straight to the store, without going
    /// through the dispatcher delegate.
    /// </summary>
    protected override void ClearState()
    {
      EncryptionStatusStateChangeAction action = new EncryptionStatusStateChangeAction(null);
      this.store.Dispatch(action);
    }

    protected override async Task OnPoll()
    {
      ContinuousHealthState continuousHealthState = this.store.GetState().ContinuousHealthState;
      // A missing health state counts as a null status, so the first poll dispatches its result.
      EncryptionStatus encryptionStatus = continuousHealthState != null ? continuousHealthState.EncryptionStatus : null;
      // The result is cast to WindowsEncryptionStatus so that its EncryptionState can be logged.
      WindowsEncryptionStatus polledEncryptionStatus = (WindowsEncryptionStatus) await this.encryptionStateService.GetEncryptionStatus();
      if (!((EncryptionStatus) polledEncryptionStatus).Equals(encryptionStatus))
      {
        EncryptionContinuousMonitor.log.Info(string.Format(Client.b("0yayLnoH8ehHTI9Gu9OXpfR8Y7KejD6d", 17), (object) polledEncryptionStatus.EncryptionState));
        EncryptionStatusStateChangeAction action = new EncryptionStatusStateChangeAction(polledEncryptionStatus);
        // The store update goes through the dispatcher delegate rather than calling Dispatch
        // directly.
        this.dispatcherInvoke.Invoke(() => this.store.Dispatch(action));
      }
    }
  }
}

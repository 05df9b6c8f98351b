/*
 * Serves device health facts from two cached slices of a Redux store, the continuous and the
 * persistent health state, and falls back to the live checks in HealthInformationService when a
 * cached value is missing. The constructor subscribes to the store, and every change to either
 * slice is copied into a private field under its own lock. Each getter override reads through
 * GetFromContinuousState or GetFromPersistentState, and a null or uninitialized answer sends the
 * call to the base class. PopulatePersistentState collects those same getter results on the thread
 * pool and dispatches them back into the store as a new persistent slice.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Redux;
using LanteLor.State;
using LanteLor.State.Actions;
using ObmeLia.Firewall;
using ObmeLia.Health;
using ObmeLia.Health.Identifiers;
using ObmeLia.Logging;
using ObmeLia.Update;
using ObmeLia.Utilities;
using ObmeLia.Utilities.Services;
using ObmeLia.Utilities.Services.Certificates;
using ObmeLia.Enums;

namespace LanteLor.Monitoring;

/// <summary>
/// Subscriptions created in the constructor stay alive until Dispose is called.
/// </summary>
public class HealthInformationMonitoringService : HealthInformationService, IHealthInformationMonitoringService, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger<HealthInformationMonitoringService>();

    private readonly IStore<AppState> _store;
    /// <summary>
    /// Each lock guards exactly one cached slice, so readers of one slice never wait on writers of
    /// the other.
    /// </summary>
    private readonly object _continuousHealthStateLock = new();
    private readonly object _persistentHealthStateLock = new();
    /// <summary>
    /// Both slices start as empty instances, so getters have an object to query before the store
    /// pushes anything.
    /// </summary>
    private ContinuousHealthState _continuousHealthState = new();
    private PersistentHealthState _persistentHealthState = new();
    private IDisposable _continuousHealthStateSubscription;
    private IDisposable _persistentHealthStateSubscription;

    /// <summary>
    /// True only when both slices are present and each reports itself ready for heartbeat; a null
    /// slice makes the whole expression false rather than throwing.
    /// </summary>
    public bool IsStateInitializedForHeartbeat =>
        _continuousHealthState != null
        && (
            _continuousHealthState.IsInitializedForHeartbeat
            && (
                _persistentHealthState != null
                && _persistentHealthState.IsInitializedForHeartbeat
            )
        );

    public bool IsStateInitialized =>
        _continuousHealthState != null
        && (
            _continuousHealthState.IsInitialized
            && (
                _persistentHealthState != null
                && _persistentHealthState.IsInitialized
            )
        );

    public HealthInformationMonitoringService(
        IStore<AppState> store,
        Assembly assembly,
        IUpdateService updateService,
        ISecurityAgentService securityAgentService,
        IRegistryService registryService,
        IEncryptionStateService encryptionStateService,
        IFileService fileService,
        ISystemService systemService,
        IPackageService packageService,
        IPasswordService passwordService,
        IUserService userService,
        ICalriLiaHealthReporter calriLiaHealthReporter,
        ITpmConnector tpmConnector,
        IAuthenticodeCertificateService authenticodeCertificateService,
        IFirewallManager firewallManager
    ) : base(
        assembly,
        updateService,
        securityAgentService,
        registryService,
        encryptionStateService,
        fileService,
        systemService,
        packageService,
        passwordService,
        userService,
        calriLiaHealthReporter,
        tpmConnector,
        authenticodeCertificateService,
        firewallManager
    )
    {
        _store = store;

        // The store is observed as a stream of AppState, and DistinctUntilChanged keeps only
        // emissions where the selected slice differs from the previous one, so unrelated store
        // changes do not rewrite the field.
        _continuousHealthStateSubscription = _store
            .DistinctUntilChanged(x => x.ContinuousHealthState)
            .Subscribe(HandleContinuousAppStateChange);

        _persistentHealthStateSubscription = _store
            .DistinctUntilChanged(x => x.PersistentHealthState)
            .Subscribe(HandlePersistentAppStateChange);
    }

    /// <summary>
    /// Ends both store subscriptions, after which the cached fields keep their last values.
    /// </summary>
    public void Dispose()
    {
        _continuousHealthStateSubscription.Dispose();
        _persistentHealthStateSubscription.Dispose();
    }

    /// <summary>
    /// Returns at once; the collection and dispatch run on the thread pool, and failures are logged
    /// inside rather than surfacing through the Task.
    /// </summary>
    public Task PopulatePersistentState()
    {
        return Task.Run(HandlePopulatePersistentState);
    }

    public override bool IsFirewallEnabled()
    {
        // The cached value is nullable, so null means unknown and triggers the live base check.
        var isFirewallEnabled = GetFromContinuousState(x => x.IsFirewallEnabled);

        if (isFirewallEnabled != null)
        {
            return isFirewallEnabled.GetValueOrDefault();
        }

        return base.IsFirewallEnabled();
    }

    public override string GetApplicationVersion()
    {
        // A null cached string falls back to the base implementation through the null-coalescing
        // operator, the same pattern as the following string getters.
        return GetFromPersistentState(x => x.ValnovanClientVersion) ?? base.GetApplicationVersion();
    }

    public override string GetUniqueSystemId()
    {
        return GetFromPersistentState(x => x.DeviceId) ?? base.GetUniqueSystemId();
    }

    public override string GetOperatingSystem()
    {
        return GetFromPersistentState(x => x.OperatingSystem) ?? base.GetOperatingSystem();
    }

    public override string GetOperatingSystemEdition()
    {
        return GetFromPersistentState(x => x.OSEdition) ?? base.GetOperatingSystemEdition();
    }

    public override bool IsVirtualMachine()
    {
        // Same unknown-versus-known handling as IsFirewallEnabled, but read from the persistent
        // slice.
        var isVirtualMachine = GetFromPersistentState(x => x.IsVirtualMachine);

        if (isVirtualMachine != null)
        {
            return isVirtualMachine.GetValueOrDefault();
        }

        return base.IsVirtualMachine();
    }

    public override string GetMachineGuid()
    {
        return GetFromPersistentState(x => x.MachineGuid) ?? base.GetMachineGuid();
    }

    public override bool GetSupportsHardwareSecurity()
    {
        var supportsHardwareSecurity = GetFromPersistentState(x => x.SupportsHardwareSecurity);

        if (supportsHardwareSecurity != null)
        {
            return supportsHardwareSecurity.GetValueOrDefault();
        }

        return base.GetSupportsHardwareSecurity();
    }

    public override bool IsWindowsServer()
    {
        var isWindowsServer = GetFromPersistentState(x => x.IsWindowsServer);

        if (isWindowsServer != null)
        {
            return isWindowsServer.GetValueOrDefault();
        }

        return base.IsWindowsServer();
    }

    public override bool? IsPasswordSet(out bool usedRealTimeCheck, string browserProcessOwner = null)
    {
        // A device with an Entra tenant id is reported as having a password set without consulting
        // any password state.
        var entraIdentifiers = GetFromContinuousState(x => x.EntraIdentifiers);

        if (entraIdentifiers?.TenantId != null)
        {
            Log.Debug("using_continuous_health_state_password_state");
            usedRealTimeCheck = false;
            return true;
        }

        usedRealTimeCheck = false;

        // A null continuous slice yields false here, so that case also takes the base path, which
        // decides usedRealTimeCheck itself.
        var isPasswordStateInitialized = GetFromContinuousState(x => x.IsPasswordStateInitialized);

        if (!isPasswordStateInitialized)
        {
            return base.IsPasswordSet(out usedRealTimeCheck, browserProcessOwner);
        }

        var isPasswordSet = GetFromContinuousState(x => x.IsPasswordSet);

        if (isPasswordSet != null)
        {
            Log.Debug("using_continuous_health_state_password_state");
        }

        // Once password state is initialized the cached nullable is returned as is, so callers can
        // receive null without any fallback.
        return isPasswordSet;
    }

    public override Task<string> GetBluetoothStatus()
    {
        var bluetoothStatus = GetFromContinuousState(x => x.BluetoothStatus);

        // A null cached status becomes the enum's default value before conversion, so this never
        // falls back to the base check.
        return Task.FromResult(
            bluetoothStatus.GetValueOrDefault().ToApiString()
        );
    }

    public override EntraIdentifiers GetEntraIdentifiers()
    {
        var isEntraStatusInitialized = GetFromContinuousState(x => x.IsEntraStatusInitialized);

        // When Entra status is initialized, the cached identifiers are returned even if null; the
        // base lookup is used only before initialization.
        if (isEntraStatusInitialized)
        {
            var entraIdentifiers = GetFromContinuousState(x => x.EntraIdentifiers);

            if (entraIdentifiers != null)
            {
                Log.Debug("using_continuous_health_state_entra_identifiers");
            }

            return entraIdentifiers;
        }

        return base.GetEntraIdentifiers();
    }

    /// <summary>
    /// Runs the selector under the lock so the slice cannot be swapped mid-read, and returns
    /// default(TR) when no slice is cached, for example null for references and nullables and false
    /// for bool.
    /// </summary>
    private TR GetFromContinuousState<TR>(Func<ContinuousHealthState, TR> selector)
    {
        TR result;

        lock (_continuousHealthStateLock)
        {
            if (_continuousHealthState == null)
            {
                return default;
            }

            result = selector(_continuousHealthState);
        }

        return result;
    }

    private TR GetFromPersistentState<TR>(Func<PersistentHealthState, TR> selector)
    {
        TR result;

        lock (_persistentHealthStateLock)
        {
            if (_persistentHealthState == null)
            {
                return default;
            }

            result = selector(_persistentHealthState);
        }

        return result;
    }

    /// <summary>
    /// Replaces the cached reference wholesale, so readers see either the old slice or the new one.
    /// </summary>
    private void HandleContinuousHealthStateChange(ContinuousHealthState continuousHealthState)
    {
        lock (_continuousHealthStateLock)
        {
            _continuousHealthState = continuousHealthState;
        }
    }

    private void HandlePersistentHealthStateChange(PersistentHealthState persistentHealthState)
    {
        lock (_persistentHealthStateLock)
        {
            _persistentHealthState = persistentHealthState;
        }
    }

    private void HandlePopulatePersistentState()
    {
        // The timer wraps the whole collection, and disposing it ends the measurement whether or
        // not an exception occurred.
        using (var timer = new CodeTimer(Log, ""))
        {
            try
            {
                // Each getter here is the override above, so already cached persistent values are
                // reused and only missing ones are read from the base class.
                var action = new PersistentHealthStateChangeAction(
                    new PersistentHealthState(
                        GetApplicationVersion(),
                        GetUniqueSystemId(),
                        GetOperatingSystem(),
                        GetOperatingSystemEdition(),
                        GetMachineGuid(),
                        IsWindowsServer(),
                        IsVirtualMachine(),
                        GetSupportsHardwareSecurity()
                    )
                );

                // The store emits the new slice, and the persistent subscription then copies it
                // into _persistentHealthState.
                _store.Dispatch(action);
            }
            catch (Exception)
            {
                // Any exception from a getter or the dispatch is swallowed after a warning, so
                // nothing is dispatched and the returned Task still completes normally.
                Log.Warn("");
            }
        }
    }

    /// <summary>
    /// Adapts the AppState emission to the slice handler; the persistent adapter below does the
    /// same for its slice.
    /// </summary>
    private void HandleContinuousAppStateChange(AppState appState)
    {
        HandleContinuousHealthStateChange(appState.ContinuousHealthState);
    }

    private void HandlePersistentAppStateChange(AppState appState)
    {
        HandlePersistentHealthStateChange(appState.PersistentHealthState);
    }
}

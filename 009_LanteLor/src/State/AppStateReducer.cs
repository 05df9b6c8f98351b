using System;
using System.Linq;

namespace LanteLor.State;

/// <summary>
/// Reduces actions that affects the state of this application
/// </summary>
public static class AppStateReducer
{
    private static readonly ObmeLia.Logging.ILog logger = ObmeLia.Logging.LogManager.GetLogger(nameof(AppStateReducer));

    /// <summary>
    /// This function runs all the reducers that affect the state of this application. This function
    /// is to be used as a redux reducer. It takes in old state and action and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old state</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new state</returns>
    public static AppState Execute(AppState oldState, Redux.IAction action)
    {
        logger.Debug("Executing reducer: " + action.GetType().Name);

        return new AppState
        {
            HealthState = HealthStateReducer(oldState.HealthState, action),
            RemediationState = RemediationStateReducer(oldState.RemediationState, action),
            RemediationResources = RemediationResourcesReducer(oldState.RemediationResources, action),
            HealthStatusResources = HealthStatusResourceReducer(oldState.HealthStatusResources, action),

            DeviceName = DeviceNameReducer(oldState.DeviceName, action),
            ApplicationName = ApplicationNameReducer(oldState.ApplicationName, action),
            ApplicationVersion = ApplicationVersionReducer(oldState.ApplicationVersion, action),
            ApplicationState = ApplicationStateReducer(oldState.ApplicationState, action),
            CloseAppState = CloseApplicationReducer(oldState.CloseAppState, action),
            MenuState = MenuStateReducer(oldState.MenuState, action),

            CalriLiaStatus = CalriLiaStatusReducer(oldState.CalriLiaStatus, action),
            EnrollAuthenticatorState = EnrollAuthenticatorReducer(oldState.EnrollAuthenticatorState, action),
            PerformMfaState = PerformMfaReducer(oldState.PerformMfaState, action),
            ErrorState = ErrorStateReducer(oldState.ErrorState, action),

            PersistentHealthState = PersistentHealthReducer(oldState.PersistentHealthState, action),
            ContinuousHealthState = ContinuousHealthReducer(oldState.ContinuousHealthState, action),
            CommunicationAvailabilityState = CommunicationAvailabilityReducer(oldState.CommunicationAvailabilityState, action),
            ErrorBannerState = ErrorBannerStateReducer(oldState.ErrorBannerState, action),
            AvailableUpdateState = AvailableUpdateReducer(oldState.AvailableUpdateState, action),
        };
    }

    /// <summary>
    /// This function reduces health-check-related state.
    /// It takes in old health state and action and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old HealthState</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new HealthState</returns>
    public static HealthState HealthStateReducer(HealthState oldState, Redux.IAction action)
    {
        logger.Debug("Executing reducer: " + action.GetType().Name);

        return new HealthState
        {
            HealthCheckData = HealthCheckReducer(oldState.HealthCheckData, action),
            PerformingHealthCheck = PerformingHealthCheckReducer(oldState.PerformingHealthCheck, action)
        };
    }

    /// <summary>
    /// This function reduces the 'performingHealthCheck' state field. 
    /// It takes in the old 'performingHealthCheck' state and an action and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old healthcheck state</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new healthcheck state</returns>
    public static bool PerformingHealthCheckReducer(bool oldState, Redux.IAction action)
    {
        switch (action)
        {
            case Actions.PerformHealthCheckAction _: return true;
            case Actions.HealthCheckAction _: return false;
            default: return oldState;
        }
    }

    /// <summary>
    /// This function reduces the Health Remediation State state field.  It takes in the old 'HealthRemediationState'
    /// state object and an action then outputs the new state.
    /// </summary>
    /// <param name="oldState">The old remediation state</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new remediation state</returns>
    public static RemediationState RemediationStateReducer(RemediationState oldState, Redux.IAction action)
    {
        switch (action)
        {
            case Actions.ActionRequiredAction hraa:
                return new RemediationState
                {
                    Failures = hraa.Failures,
                    HelpdeskText = hraa.HelpdeskText,
                    RequiredVersion = hraa.RequiredVersion,
                    RemediationMessages = hraa.RemediationMessages
                };
            case Actions.ClearRemediationStateAction _: return new RemediationState();
            default: return oldState;
        }
    }

    /// <summary>
    /// This function reduces a new LanteLorData into the health reports.
    /// It takes in the old HealthReports data and an action then outputs the new reports.
    /// </summary>
    /// <param name="oldData">The old HealthData</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new reports.</returns>
    public static ObmeLia.Health.IHealthCheckData? HealthCheckReducer(ObmeLia.Health.IHealthCheckData? oldData, Redux.IAction action)
    {
        return action is Actions.HealthCheckAction hca ? hca.Data.Merge(oldData) : oldData;
    }

    /// <summary>
    /// This function reduces a new RemediationResources into the remedation resources state field.  It takes in the 
    /// old RemediationResources state and an action and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old RemediationResources State.</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new RemediationResources</returns>
    public static Models.RemediationResources RemediationResourcesReducer(Models.RemediationResources oldState, Redux.IAction action)
    {
        return action is Actions.SetRemediationResourcesAction sra ? sra.RemediationResources : oldState;
    }

    /// <summary>
    /// This function reduces new health status resources into the health status resources state field.
    /// It takes in the old health status resources state and action and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old HealthStatusResources state.</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new HealthStatusResources</returns>
    public static Models.HealthStatusResources HealthStatusResourceReducer(Models.HealthStatusResources oldState, Redux.IAction action)
    {
        return action is Actions.SetHealthStatusResourcesAction shsra ? shsra.HealthStatusResources : oldState;
    }

    /// <summary>
    /// This function reduces a new device name into the device name state field.  It takes in the old device name state
    /// and action, and outputs the new device name state.
    /// </summary>
    /// <param name="oldState">The old device name</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new device name</returns>
    public static string DeviceNameReducer(string oldState, Redux.IAction action)
    {
        switch (action)
        {
            case Actions.DeviceNameAction dna: return dna.DeviceName;
            case Actions.HealthCheckAction hca: return hca.Data?.DeviceName;
            default: return oldState;
        };
    }

    /// <summary>
    /// This function reduces a new application name into the application name state field. It takes in the old 
    /// application name state and action and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old application name</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new application name</returns>
    public static string ApplicationNameReducer(string oldState, Redux.IAction action)
    {
        return action is Actions.ApplicationNameAction appNameAction ?
            appNameAction.ApplicationName : oldState;
    }

    /// <summary>
    /// This function reduces a new application version into the application version state field. It takes in the old
    /// application version state and action, and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old application version</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new application version</returns>
    public static string ApplicationVersionReducer(string oldState, Redux.IAction action)
    {
        return action is Actions.ApplicationVersionAction appVersionAction ?
     appVersionAction.ApplicationVersion : oldState;
    }

    /// <summary>
    /// This function reduces a new application state into the application state state field. It takes in the old 
    /// application state state and action, and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old application state</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new application state</returns>
    public static ObmeLia.Enums.ApplicationState ApplicationStateReducer(ObmeLia.Enums.ApplicationState oldState, Redux.IAction action)
    {
        switch (action)
        {
            case Actions.ApplicationLifecycleAction ala: return ala.ApplicationState;
            case Actions.CloseApplicationAction caa: return caa.ApplicationState;
            default: return oldState;
        };
    }

    /// <summary>
    /// This function reduces a new CloseAppState into the close app state state field. It takes in the old CloseAppState
    /// state and action, and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old CloseAppState</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new CloseAppState</returns>
    public static CloseAppState CloseApplicationReducer(CloseAppState oldState, Redux.IAction action)
    {
        return action is Actions.CloseApplicationAction cca ?
            new CloseAppState { NumberOfAttempts = cca.NumberOfAttempts, CloseApplicationCalled = true } : oldState;
    }

    /// <summary>
    /// This function reduces 'MenuState' state field. It takes in the old MenuState State and action and outputs the
    /// new state.
    /// </summary>
    /// <param name="state">The old menu state</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new menu state</returns>
    public static MenuState MenuStateReducer(MenuState state, Redux.IAction action)
    {
        if (action is Actions.MenuItemUpdateAction updateAction)
        {
            try
            {
                Models.FlyoutItem existingFlyoutItem = state.FlyoutItems.FirstOrDefault(i => i.Tag == updateAction.ItemTag);
                int index = state.FlyoutItems.IndexOf(existingFlyoutItem);
                state.FlyoutItems[index] = Models.FlyoutItem.Apply(existingFlyoutItem, updateAction.Update);
            }
            catch (Exception ex)
            {
                logger.ErrorAndReport("Failed to update menu item.", ex);
            }
        }

        return state;
    }

    /// <summary>
    /// This function reduces 'CalriLiaStatus' state field. It takes in the old CalriLiaStatus state and action and
    /// outputs the new state.
    /// </summary>
    /// <param name="oldState">The old CalriLiaedStatus State</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>the new CalriLiaedStatus State</returns>
    public static ObmeLia.Web.CalriLiaStatus CalriLiaStatusReducer(ObmeLia.Web.CalriLiaStatus oldState, Redux.IAction action)
    {
        return action is Actions.CalriLiaStatusAction dcsa ? dcsa.CalriLiaStatus : oldState;
    }

    /// <summary>
    /// This function reduces 'EnrollAuthenticatorState' state field. It takes in the old EnrollAuthenticatorState state
    /// and action and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old EnrollAuthenticatorState State</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new EnrollAuthenticatorState State</returns>
    public static EnrollAuthenticatorState EnrollAuthenticatorReducer(EnrollAuthenticatorState oldState, Redux.IAction action)
    {
        switch (action)
        {
            case Actions.EnrollAuthenticatorAction eaa: return new EnrollAuthenticatorState
            {
                EnrollmentData = eaa.EnrollmentData,
                EnrollmentResponseData = oldState.EnrollmentResponseData
            };
            case Actions.EnrollAuthenticatorResponseAction earesp: return new EnrollAuthenticatorState
            {
                EnrollmentData = oldState.EnrollmentData,
                EnrollmentResponseData = earesp.EnrollmentResponseData
            };
            case Actions.ClearEnrollmentStateAction _: return new EnrollAuthenticatorState();
            default: return oldState;
        }
    }

    /// <summary>
    /// This function reduces 'PerformMfaState' state field. It takes in the old PerformMfaState state and action and 
    /// outputs the new state.
    /// </summary>
    /// <param name="oldState">The old PerformMfaState State</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new PerformMfaState State</returns>
    public static PerformMfaState PerformMfaReducer(PerformMfaState oldState, Redux.IAction action)
    {
        switch (action)
        {
            case Actions.InitializeMfaStateAction imsa: return new PerformMfaState(imsa.MfaData);
            case Actions.ClearMfaStateAction _: return new PerformMfaState();
            default: return oldState;
        }
    }

    /// <summary>
    /// This function reduces 'ErrorState' state field. It takes in the old ErrorState state and action, and outputs
    /// the new state.
    /// </summary>
    /// <param name="oldState">The old error state</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new error state</returns>
    public static ErrorState ErrorStateReducer(ErrorState oldState, Redux.IAction action)
    {
        return action is Actions.HandleErrorAction hea ? new ErrorState(hea.Exception) : oldState;
    }

    /// <summary>
    /// This function reduces 'BannerState' state field. It takes in the old BannerState state an action and outputs
    /// the new state
    /// </summary>
    /// <param name="oldState">The old banner state</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new banner state</returns>
    public static ErrorBannerState ErrorBannerStateReducer(ErrorBannerState oldState, Redux.IAction action)
    {
        if (action is Actions.ErrorBannerAddItemAction eaaia)
        {
            if (eaaia.State.Severity == Models.BannerSeverity.Error)
            {
                oldState.ErrorItems = oldState.ErrorItems.Append(eaaia.State).ToList();
            }
            else if (eaaia.State.Severity == Models.BannerSeverity.Warning)
            {
                oldState.WarningItems = oldState.WarningItems.Append(eaaia.State).ToList();
            }
        }
        else if (action is Actions.ErrorBannerClearItemTypeAction ebict)
        {
            oldState.ErrorItems = oldState.ErrorItems.Where(item => !ebict.ItemType.IsAssignableFrom(item.GetType())).ToList();
            oldState.WarningItems = oldState.WarningItems.Where(item => !ebict.ItemType.IsAssignableFrom(item.GetType())).ToList();
        }

        return oldState;
    }

    /// <summary>
    /// This function reduces 'PersistentHealthState' state field. It takes in the old PersistentHealthState state and 
    /// action, and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old persistent health state</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new persistent health state</returns>
    public static PersistentHealthState PersistentHealthReducer(PersistentHealthState oldState, Redux.IAction action)
    {
        return action is Actions.PersistentHealthStateChangeAction phsca ? phsca.PersistentHealthState : oldState;
    }

    /// <summary>
    /// This function reduces 'ContinuousHealthState' field. It takes in the old ContinuousHealthState state and an
    /// action and outputs the new state.
    /// </summary>
    /// <param name="oldState">The old continuous health state</param>
    /// <param name="action">the action to be performed</param>
    /// <returns>The new continuous health</returns>
    public static ContinuousHealthState ContinuousHealthReducer(ContinuousHealthState oldState, Redux.IAction action)
    {
        switch (action)
        {
            case Actions.FirewallStateChangeAction fsca: return new ContinuousHealthState(fsca.Enabled, oldState.SecurityAgents, oldState.ManagementAgents, oldState.IsPasswordSet, oldState.IsPasswordStateInitialized, oldState.BluetoothStatus, oldState.EntraIdentifiers, oldState.IsEntraStatusInitialized, oldState.EncryptionStatus);
            case Actions.SecurityAgentsChangeAction sacha: return new ContinuousHealthState(oldState.IsFirewallEnabled, sacha.SecurityAgents, oldState.ManagementAgents, oldState.IsPasswordSet, oldState.IsPasswordStateInitialized, oldState.BluetoothStatus, oldState.EntraIdentifiers, oldState.IsEntraStatusInitialized, oldState.EncryptionStatus);
            case Actions.ManagementAgentsChangeAction magcha: return new ContinuousHealthState(oldState.IsFirewallEnabled, oldState.SecurityAgents, magcha.ManagementAgents, oldState.IsPasswordSet, oldState.IsPasswordStateInitialized, oldState.BluetoothStatus, oldState.EntraIdentifiers, oldState.IsEntraStatusInitialized, oldState.EncryptionStatus);
            case Actions.EncryptionStatusStateChangeAction escha: return new ContinuousHealthState(oldState.IsFirewallEnabled, oldState.SecurityAgents, oldState.ManagementAgents, oldState.IsPasswordSet, oldState.IsPasswordStateInitialized, oldState.BluetoothStatus, oldState.EntraIdentifiers, oldState.IsEntraStatusInitialized, escha.EncryptionStatus);
            case Actions.PasswordStateChangeAction pscha: return new ContinuousHealthState(oldState.IsFirewallEnabled, oldState.SecurityAgents, oldState.ManagementAgents, pscha.IsPasswordSet, pscha.IsPasswordStateInitialized, oldState.BluetoothStatus, oldState.EntraIdentifiers, oldState.IsEntraStatusInitialized, oldState.EncryptionStatus);
            case Actions.BluetoothStateChangeAction bscha: return new ContinuousHealthState(oldState.IsFirewallEnabled, oldState.SecurityAgents, oldState.ManagementAgents, oldState.IsPasswordSet, oldState.IsPasswordStateInitialized, bscha.Status, oldState.EntraIdentifiers, oldState.IsEntraStatusInitialized, oldState.EncryptionStatus);
            case Actions.EntraJoinAction entraJoin: return new ContinuousHealthState(oldState.IsFirewallEnabled, oldState.SecurityAgents, oldState.ManagementAgents, true, true, oldState.BluetoothStatus, entraJoin.Identifiers, true, oldState.EncryptionStatus);
            case Actions.EntraNotJoinedAction _: return new ContinuousHealthState(oldState.IsFirewallEnabled, oldState.SecurityAgents, oldState.ManagementAgents, null, false, oldState.BluetoothStatus, null, true, oldState.EncryptionStatus);
            default: return oldState;
        }
    }

    /// <summary>
    /// This function reduces state that is related to the availability of communication with the endpoint health
    /// service.
    /// </summary>
    /// <param name="oldState">The old state</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new state</returns>
    public static CommunicationAvailabilityState CommunicationAvailabilityReducer(CommunicationAvailabilityState oldState, Redux.IAction action)
    {
        switch (action)
        {
            case Actions.EndpointHealthServAvailabilityChangeAction eha: return new CommunicationAvailabilityState
            {
                EndpointHealthServAvailability = eha.Avaliability,
                LastEndpointHealthServHost = oldState.LastEndpointHealthServHost
            };
            case Actions.EndpointHealthServHostChangeAction ehhca: return new CommunicationAvailabilityState
            {
                EndpointHealthServAvailability = oldState.EndpointHealthServAvailability,
                LastEndpointHealthServHost = ehhca.EndpointHealthHost
            };
            default: return oldState;
        }
    }

    /// <summary>
    /// This function reduces state that is related to the available Endpoint Health update
    /// </summary>
    /// <param name="oldState">The old state</param>
    /// <param name="action">The action to be performed</param>
    /// <returns>The new state</returns>
    static AvailableUpdateState AvailableUpdateReducer(AvailableUpdateState oldState, Redux.IAction action)
    {
        if (action is Actions.AvailableUpdateVersionChangeAction updateAction)
        {
            return new AvailableUpdateState { Version = updateAction.AvailableUpdateVersion };
        }

        return oldState;
    }
}

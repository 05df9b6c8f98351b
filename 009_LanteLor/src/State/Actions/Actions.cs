/*
 * Defines the action objects sent through a Redux-style store. Each class implements IAction and
 * only carries a payload from the code that dispatches it to whatever matches on its type. Every
 * constructor copies its arguments straight into members, and no class validates or transforms
 * them, so a null list, exception or host passes through unchanged. Most payloads have private
 * setters and are fixed after construction. The password, Bluetooth, endpoint-host, availability
 * and error-banner actions expose public setters, the menu update uses public fields, and two
 * actions carry no data at all.
 */
using static LanteLor.Components.NavigationFlyout;
using LanteLor.Models;
using ObmeLia.DesktopAuthenticator.Models;
using ObmeLia.Enums;
using ObmeLia.Health;
using ObmeLia.Web;
using Redux;
using System;
using System.Collections.Generic;

namespace LanteLor.State.Actions
{
    /// <summary>
    /// Pairs a flyout menu item, identified by its MenuItems tag, with the FlyoutItemUpdate to
    /// apply to it. Both are public mutable fields, so anything holding the action can change them
    /// after dispatch.
    /// </summary>
    public class MenuItemUpdateAction : IAction
    {
        public MenuItemUpdateAction(MenuItems itemTag, FlyoutItemUpdate update)
        {
            ItemTag = itemTag;
            Update = update;
        }

        public MenuItems ItemTag;
        public FlyoutItemUpdate Update;
    }

    public class CalriLiaStatusAction : IAction
    {
        public CalriLiaStatusAction(CalriLiaStatus calriLiaStatus)
        {
            CalriLiaStatus = calriLiaStatus;
        }

        public CalriLiaStatus CalriLiaStatus { get; private set; }
    }

    public class EnrollAuthenticatorAction : IAction
    {
        public EnrollAuthenticatorAction(EnrollmentData enrollmentData)
        {
            EnrollmentData = enrollmentData;
        }

        public EnrollmentData EnrollmentData { get; private set; }
    }
    public class EnrollAuthenticatorResponseAction : IAction
    {
        public EnrollAuthenticatorResponseAction(AuthenticatorEnrollmentResponseData enrollmentResponseData)
        {
            EnrollmentResponseData = enrollmentResponseData;
        }

        public AuthenticatorEnrollmentResponseData EnrollmentResponseData { get; private set; }
    }

    /// <summary>
    /// Has no payload, so the action type itself is the whole message and can only be told apart by
    /// its type.
    /// </summary>
    public class ClearEnrollmentStateAction : IAction { }

    public class InitializeMfaStateAction : IAction
    {
        public InitializeMfaStateAction(AuthenticatorMfaData mfaData)
        {
            MfaData = mfaData;
        }

        public AuthenticatorMfaData MfaData { get; private set; }
    }

    /// <summary>
    /// Has no payload, like ClearEnrollmentStateAction, so only its type distinguishes it.
    /// </summary>
    public class ClearMfaStateAction : IAction { }

    #region ValnovanAppState
    public class HandleErrorAction : IAction
    {
        public HandleErrorAction(Exception ex)
        {
            Exception = ex;
        }

        public Exception Exception { get; private set; }
    }

    public class PersistentHealthStateChangeAction : IAction
    {
        public PersistentHealthStateChangeAction(PersistentHealthState persistentHealthState)
        {
            this.PersistentHealthState = persistentHealthState;
        }

        public PersistentHealthState PersistentHealthState { get; private set; }
    }

    /// <summary>
    /// The nullable bool lets a dispatcher send null as a third value besides true and false.
    /// </summary>
    public class FirewallStateChangeAction : IAction
    {
        public FirewallStateChangeAction(bool? enabled)
        {
            Enabled = enabled;
        }

        public bool? Enabled { get; private set; }
    }

    public class SecurityAgentsChangeAction : IAction
    {
        /// <summary>
        /// The list reference is stored as given rather than copied, so later changes to the
        /// caller's list are visible through the action.
        /// </summary>
        public SecurityAgentsChangeAction(List<Agent> securityAgents)
        {
            SecurityAgents = securityAgents;
        }

        public List<Agent> SecurityAgents { get; private set; }
    }

    public class ManagementAgentsChangeAction : IAction
    {
        public ManagementAgentsChangeAction(List<Agent> managementAgents)
        {
            ManagementAgents = managementAgents;
        }

        public List<Agent> ManagementAgents { get; private set; }
    }

    public class EncryptionStatusStateChangeAction : IAction
    {
        public EncryptionStatusStateChangeAction(ObmeLia.Health.EncryptionStatus encryptionStatus)
        {
            EncryptionStatus = encryptionStatus;
        }

        public ObmeLia.Health.EncryptionStatus EncryptionStatus { get; private set; }
    }

    public class PasswordStateChangeAction : IAction
    {
        /// <summary>
        /// isPasswordStateInitialized defaults to true, so new PasswordStateChangeAction(false)
        /// marks the state as initialized with no password set. Passing false explicitly is the
        /// only way to dispatch a not-yet-initialized password state.
        /// </summary>
        public PasswordStateChangeAction(bool? isPasswordSet, bool isPasswordStateInitialized = true)
        {
            IsPasswordSet = isPasswordSet;
            IsPasswordStateInitialized = isPasswordStateInitialized;
        }

        public bool IsPasswordStateInitialized { get; set; }
        public bool? IsPasswordSet { get; set; }
    }

    public class BluetoothStateChangeAction : IAction
    {
        public BluetoothStateChangeAction(BluetoothStatus? status)
        {
            Status = status;
        }

        public BluetoothStatus? Status { get; set; }
    }

    public class EndpointHealthServAvailabilityChangeAction : IAction
    {
        public EndpointHealthServAvailabilityChangeAction(ServerAvailability? avaliability)
        {
            Avaliability = avaliability;
        }
        public ServerAvailability? Avaliability { get; set; }
    }

    public class EndpointHealthServHostChangeAction : IAction
    {
        public EndpointHealthServHostChangeAction(string endpointHealthHost)
        {
            EndpointHealthHost = endpointHealthHost;
        }
        public string EndpointHealthHost { get; set; }
    }

    /// <summary>
    /// The ErrorBannerItem to add is held in a property named State, with a public setter.
    /// </summary>
    public class ErrorBannerAddItemAction : IAction
    {
        public ErrorBannerAddItemAction(ErrorBannerItem state)
        {
            this.State = state;
        }

        public ErrorBannerItem State { get; set; }
    }
    #endregion
}

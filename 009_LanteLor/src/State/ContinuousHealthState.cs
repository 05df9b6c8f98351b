/*
 * Holds a snapshot of device health readings (firewall, security and management agents, password,
 * Bluetooth, Entra identifiers and encryption) whose private setters mean values arrive only
 * through the constructor. Two computed properties report readiness. IsInitializedForHeartbeat
 * needs firewall, security agent and password readings. IsInitialized additionally needs Entra
 * status and a Bluetooth reading. ManagementAgents, IsPasswordSet, EntraIdentifiers and
 * EncryptionStatus never affect either check.
 */
using System.Collections.Generic;
using Redux;
using ObmeLia.Health;
using System.Windows;
using ObmeLia.Enums;
using ObmeLia.Health.Identifiers;
using System.Security.Principal;

namespace LanteLor.State
{
    public class ContinuousHealthState
    {
        public bool? IsFirewallEnabled { get; private set; }

        public List<Agent> SecurityAgents { get; private set; }
        public List<Agent> ManagementAgents { get; private set; }
        public bool? IsPasswordSet { get; private set; }
        public bool IsPasswordStateInitialized { get; private set; }

        public BluetoothStatus? BluetoothStatus { get; private set; }
        public EntraIdentifiers EntraIdentifiers { get; private set; }
        public bool IsEntraStatusInitialized { get; private set; }
        public EncryptionStatus EncryptionStatus { get; private set; }

        /// <summary>
        /// Checks heartbeat readiness first, then the Entra flag, then that some Bluetooth value is
        /// present; which Bluetooth value it is does not matter.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                if (!IsInitializedForHeartbeat)
                {
                    return false;
                }

                if (!IsEntraStatusInitialized)
                {
                    return false;
                }

                if (BluetoothStatus != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Null means not yet read, so a firewall value of false and an empty SecurityAgents list
        /// both count as read. Example: firewall false, no agents (empty list) and password state
        /// initialized give true.
        /// </summary>
        public bool IsInitializedForHeartbeat
        {
            get
            {
                if (IsFirewallEnabled == null)
                {
                    return false;
                }

                if (SecurityAgents == null)
                {
                    return false;
                }

                return IsPasswordStateInitialized;
            }
        }

        /// <summary>
        /// Leaves every property at its default (nulls and false flags), so both readiness checks
        /// return false.
        /// </summary>
        public ContinuousHealthState()
        {
        }

        public ContinuousHealthState(
            bool? isFirewallEnabled,
            List<Agent> securityAgents,
            List<Agent> managementAgents,
            bool? isPasswordSet,
            bool initializingPasswordState,
            BluetoothStatus? bluetoothStatus,
            EntraIdentifiers entraIdentifiers,
            bool isEntraStatusInitialized,
            EncryptionStatus encryptionStatus)
        {
            IsFirewallEnabled = isFirewallEnabled;
            SecurityAgents = securityAgents;
            ManagementAgents = managementAgents;
            IsPasswordSet = isPasswordSet;
            // The initializingPasswordState argument sets IsPasswordStateInitialized, which gates
            // heartbeat readiness regardless of whether IsPasswordSet is null.
            IsPasswordStateInitialized = initializingPasswordState;
            BluetoothStatus = bluetoothStatus;
            EntraIdentifiers = entraIdentifiers;
            IsEntraStatusInitialized = isEntraStatusInitialized;
            EncryptionStatus = encryptionStatus;
        }
    }
}

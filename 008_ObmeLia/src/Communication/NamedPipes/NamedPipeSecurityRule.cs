using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ObmeLia.Communication.NamedPipes
{
    public static class NamedPipeSecurityRule
    {
        /// <summary>
        /// Built once at type load and shared by every pipe that uses it, so callers must not
        /// modify these instances.
        /// </summary>
        public static readonly PipeSecurity LocalReadWriteAuthUsersSingleConnection = CreateLocalReadWriteAuthUsersSingleConnectionSecurityRule();
        public static readonly PipeSecurity LocalReadWriteAuthUsersMultipleConnections = CreateLocalReadWriteAuthUsersMultipleConnectionsSecurityRule();
        public static readonly PipeSecurity LocalReadWriteAuthUsersPrivilegedInstances = CreateLocalReadWriteAuthUsersPrivilegedInstancesSecurityRule();

        /// <summary>
        /// ReadWrite lacks CreateNewInstance, so authenticated users can connect but cannot open
        /// extra instances of the pipe.
        /// </summary>
        private static PipeSecurity CreateLocalReadWriteAuthUsersSingleConnectionSecurityRule()
        {
            var pipeSecurity = new PipeSecurity();

            // For safety, deny network logon (most familiar attack vector)
            var denyNetworkAccessRule = new PipeAccessRule(
               new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
               PipeAccessRights.FullControl,
               AccessControlType.Deny
            );
            // Deny entries are evaluated before allow entries, so a network logon is refused even
            // though it is also an authenticated user.
            pipeSecurity.AddAccessRule(denyNetworkAccessRule);

            var localUserAccessRule = new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount)),
                PipeAccessRights.ReadWrite,
                AccessControlType.Allow
            );
            pipeSecurity.AddAccessRule(localUserAccessRule);

            return pipeSecurity;
        }

        /// <summary>
        /// Grants read-write to exactly one account, given as a SID string such as "S-1-5-21-...",
        /// and a malformed string throws from the SecurityIdentifier constructor.
        /// </summary>
        public static PipeSecurity CreateLocalReadWriteForUser(string userSid)
        {
            if (string.IsNullOrEmpty(userSid))
            {
                throw new ArgumentException("User SID must not be null or empty", nameof(userSid));
            }

            var pipeSecurity = new PipeSecurity();

            // Deny network logon
            var denyNetworkAccessRule = new PipeAccessRule(
               new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
               PipeAccessRights.FullControl,
               AccessControlType.Deny
            );
            pipeSecurity.AddAccessRule(denyNetworkAccessRule);

            var localUserAccessRule = new PipeAccessRule(
                new SecurityIdentifier(userSid),
                PipeAccessRights.ReadWrite,
                AccessControlType.Allow
            );
            pipeSecurity.AddAccessRule(localUserAccessRule);

            return pipeSecurity;
        }

        /// <summary>
        /// Same as the single-connection rule, but authenticated users also get CreateNewInstance
        /// so a caller can open a new instance without waiting for the server to recreate one.
        /// </summary>
        private static PipeSecurity CreateLocalReadWriteAuthUsersMultipleConnectionsSecurityRule()
        {
            var pipeSecurity = new PipeSecurity();

            // For safety, deny network logon (most familiar attack vector)
            var denyNetworkAccessRule = new PipeAccessRule(
               new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
               PipeAccessRights.FullControl,
               AccessControlType.Deny
            );
            pipeSecurity.AddAccessRule(denyNetworkAccessRule);

            // The GetValnovanHealthForCurrentUser method will create a new pipe instance.
            // This existing implementation removes the CreateNewInstance permission to require singular connection to pipe
            // and therefor requires opening of a new pipe instance, which triggers a pipe re-creation on the server side.
            // The pipe has a timeout that can vary from half a second to upwards of a few seconds.  We allow CreateNewInstance
            // access to avoid this as access is controlled by an inherrent trust that we made with the signature check.
            var localUserAccessRule = new PipeAccessRule(
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null).Translate(typeof(NTAccount)),
                PipeAccessRights.ReadData | PipeAccessRights.WriteData | 
                PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes |
                PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes | 
                PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadPermissions,
                AccessControlType.Allow
            );
            pipeSecurity.AddAccessRule(localUserAccessRule);

            return pipeSecurity;
        }

        /// <summary>
        /// Only LocalSystem and Administrators may create instances, so a non-privileged process
        /// cannot take over the pipe name by creating its own server instance.
        /// </summary>
        private static PipeSecurity CreateLocalReadWriteAuthUsersPrivilegedInstancesSecurityRule()
        {
            var pipeSecurity = new PipeSecurity();

            // For safety, deny network logon (most familiar attack vector)
            var denyNetworkSid = new SecurityIdentifier(WellKnownSidType.NetworkSid, null);
            pipeSecurity.AddAccessRule(new PipeAccessRule(
                denyNetworkSid,
                PipeAccessRights.FullControl,
                AccessControlType.Deny
            ));

            // ReadPermissions is included so privileged holders can read the pipe's security
            // descriptor; no right here allows changing it.
            PipeAccessRights adminAccessRights = PipeAccessRights.ReadData | PipeAccessRights.WriteData |
                                PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes |
                                PipeAccessRights.ReadExtendedAttributes  | PipeAccessRights.WriteExtendedAttributes | 
                                PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadPermissions;

            var localSystemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            pipeSecurity.AddAccessRule(new PipeAccessRule(
                localSystemSid,
                adminAccessRights,
                AccessControlType.Allow
            ));

            // Allow Administrator to create new pipe instances.
            var administratorsGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            pipeSecurity.AddAccessRule(new PipeAccessRule(
                administratorsGroupSid,
                adminAccessRights,
                AccessControlType.Allow
            ));

            // Allow Non-admin users to connect in a read-write manner. Do not allow them to create new instances.
            // This inhibits a the denial-of-service of a priviliged server instance because the server is
            // the one responsible for public pipe instance creation
            var authenticatedUsersSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
            // Authenticated users also match administrators, but allow entries add up, so
            // administrators keep CreateNewInstance from their own entry.
            pipeSecurity.AddAccessRule(new PipeAccessRule(
                authenticatedUsersSid,
                PipeAccessRights.ReadWrite,
                AccessControlType.Allow
            ));

            return pipeSecurity;
        }
    }
}

/*
 * Plain mutable state holders for an available update version, a close-app request flag with an
 * attempt counter, and the last known endpoint health server availability and host.
 */
using ObmeLia.Enums;
using ObmeLia.Health.Identifiers;
using System;

namespace LanteLor.State
{
    public class AvailableUpdateState
    {
        public Version Version { get; set; }
    }

    public class CloseAppState
    {
        public bool CloseApplicationCalled { get; set; }
        public int NumberOfAttempts { get; set; }

        /// <summary>
        /// Starts with no close requested and zero attempts.
        /// </summary>
        public CloseAppState()
        {
            CloseApplicationCalled = false;
            NumberOfAttempts = 0;
        }
    }

    public class CommunicationAvailabilityState
    {
        public ServerAvailability? EndpointHealthServAvailability { get; set; }
        public string LastEndpointHealthServHost { get; set; }
    }
}

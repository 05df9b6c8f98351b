/*
 * Holds two string identifiers that serialize as enrollments and autopilot, with setters limited
 * to this assembly.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Health.Identifiers
{
    [DataContract]
    public class FoundIntuneIdentifiers
    {
        string EnrollmentsID;
        string AutoPilotID;

        /// <summary>
        /// Neither member is required, so either may be null after deserialization.
        /// </summary>
        [DataMember(Name = "enrollments")]
        public string EnrollmentsId { get => EnrollmentsID; internal set => EnrollmentsID = value; }

        [DataMember(Name = "autopilot")]
        public string AutoPilotId { get => AutoPilotID; internal set => AutoPilotID = value; }
    }
}

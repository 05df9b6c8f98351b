/*
 * Keeps a fixed two-way mapping between remediation categories and their lowercase text codes, and
 * builds an image resource key from each code. The enum carries the same codes as EnumMember
 * values for data-contract serialization, while the string constants and the two switch methods
 * repeat that mapping in code. A new category needs a matching enum member, constant and case in
 * both methods, or its text falls back to "unknown".
 */
using System.Runtime.Serialization;

namespace ObmeLia.Remediation
{
    public static class RemediationEntities
    {
        [DataContract(Name = "entity")]
        public enum RemediationEntity
        {
            [EnumMember(Value = "unknown")]
            Unknown = 0,

            [EnumMember(Value = "firewall")]
            Firewall,

            [EnumMember(Value = "updates")]
            Updates,

            [EnumMember(Value = "encryption")]
            Encryption,

            [EnumMember(Value = "encryption_unsupported")]
            EncryptionUnsupported,

            [EnumMember(Value = "password")]
            Password,

            [EnumMember(Value = "security_agents")]
            SecurityAgents,

            [EnumMember(Value = "windows_hello_not_enrolled")]
            WindowsHelloNotEnrolled,

            /// <summary>
            /// Empty is an alias with the same value 0 as Unknown, so a default-initialized value
            /// equals both and converts to "unknown".
            /// </summary>
            Empty = Unknown,
        }

        /// <summary>
        /// These constants repeat the EnumMember values above and the switches below match on them,
        /// so both spellings must stay identical or serialized text and converted text will
        /// disagree.
        /// </summary>
        public const string EncryptionEntity = "encryption";
        public const string EncryptionUnsupportedEntity = "encryption_unsupported";
        public const string FirewallEntity = "firewall";
        public const string PasswordEntity = "password";
        public const string UnknownEntity = "unknown";
        public const string UpdatesEntity = "updates";
        public const string SecurityAgentsEntity = "security_agents";
        public const string WindowsHelloNotEnrolled = "windows_hello_not_enrolled";

        public static string EntityToString(RemediationEntity entity)
        {
            switch (entity)
            {
                case RemediationEntity.Unknown:
                    return UnknownEntity;
                case RemediationEntity.Firewall:
                    return FirewallEntity;
                case RemediationEntity.Updates:
                    return UpdatesEntity;
                case RemediationEntity.Encryption:
                    return EncryptionEntity;
                case RemediationEntity.EncryptionUnsupported:
                    return EncryptionUnsupportedEntity;
                case RemediationEntity.Password:
                    return PasswordEntity;
                case RemediationEntity.SecurityAgents:
                    return SecurityAgentsEntity;
                case RemediationEntity.WindowsHelloNotEnrolled:
                    return WindowsHelloNotEnrolled;
            }

            // Reached only for numbers outside the named members, for example
            // (RemediationEntity)42, which yields "unknown" instead of throwing.
            return UnknownEntity;
        }

        /// <summary>
        /// C# string switches compare exactly and case-sensitively, so "Firewall" or " firewall"
        /// map to Unknown, and a null argument also falls to default without throwing.
        /// </summary>
        public static RemediationEntity EntityFromString(string entity)
        {
            switch (entity)
            {
                case PasswordEntity:
                    return RemediationEntity.Password;
                case FirewallEntity:
                    return RemediationEntity.Firewall;
                case UpdatesEntity:
                    return RemediationEntity.Updates;
                case EncryptionEntity:
                    return RemediationEntity.Encryption;
                case EncryptionUnsupportedEntity:
                    return RemediationEntity.EncryptionUnsupported;
                case SecurityAgentsEntity:
                    return RemediationEntity.SecurityAgents;
                case WindowsHelloNotEnrolled:
                    return RemediationEntity.WindowsHelloNotEnrolled;
                // "unknown" has no case of its own and lands here, so a round trip through
                // EntityToString gives back the same member for every named value.
                default:
                    return RemediationEntity.Unknown;
            }
        }

        public static string ResourceKeyForEntity(RemediationEntity entity)
        {
            // Builds the image resource key from the text code, so Firewall gives
            // "valnovan_firewallDrawingImage"; renaming a code also changes the key that must exist in
            // the resources.
            return "valnovan_" + EntityToString(entity) + "DrawingImage";
        }
    }
}

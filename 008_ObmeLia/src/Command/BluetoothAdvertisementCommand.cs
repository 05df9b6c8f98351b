/*
 * Holds a Bluetooth advertisement request, serialized as service_uuid and encrypted_payload with
 * Type left out; IsRequired only makes the serializer demand the members, so empty strings are
 * caught by Validate, which callers must invoke themselves.
 */
using System;
using System.Runtime.Serialization;
using ObmeLia.Exceptions;

namespace ObmeLia.Command
{
    [DataContract]
    public class BluetoothAdvertisementCommand : IPostCommand
    {
        [IgnoreDataMember]
        public CommandType Type => CommandType.BluetoothAdvertisement;

        [DataMember(Name = "service_uuid", IsRequired = true)]
        public string ServiceId { get; internal set; }

        [DataMember(Name = "encrypted_payload", IsRequired = true)]
        public string EncryptedPayload { get; internal set; }

        public BluetoothAdvertisementCommand(string serviceId, string encryptedPayload)
        {
            ServiceId = serviceId;
            EncryptedPayload = encryptedPayload;
        }

        /// <summary>
        /// Throws ArgumentException on a null or empty value, checking ServiceId first, so when
        /// both are missing only the service message is reported.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrEmpty(ServiceId))
            {
                throw new ArgumentException("Bluetooth advertisement must contain a service uuid");
            }
            if (string.IsNullOrEmpty(EncryptedPayload))
            {
                throw new ArgumentException("Bluetooth advertisement must contain an encrypted payload");
            }
        }
    }
}

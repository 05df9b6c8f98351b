using System.Runtime.Serialization;

namespace ObmeLia.Health
{
	/// <summary>
	/// Signatures sent with the secure payload; each field is serialized under its snake_case name.
	/// </summary>
	[DataContract]
	public class SseSecurePayloadSignatures
	{
		/// <summary>
		/// Two inputs encoded with Base64 and concatenated together with a period and then encoded 
		/// using PKCS#1 v1.5 padding with SHA-512 and the device identity key.
		///
		/// 1. Payload descriptor - Base64 encoded JSON with the fields purpose, created_at, expires_at. e.g. {"purpose":"device-registration"}
		/// 2. SHA256 Hash of the payload scopes
		/// </summary>
		[DataMember(Name = "registration_signature")]
		public string RegistrationSignature;

		/// <summary>
		/// The following imputs encodes with Base64 and concatenated together with a period:
		/// 1. Payload descriptor
		/// 2. SHA256 Hash of the payload scopes
		///
		/// And also JSON encodes device_info including valnovan_certificate,  platform, device, and username.
		///
		/// ValnovanCertificate -> Base64 DER encoded X.509 certificate provided from the enrollment request as device_certificate in the device_info field
		/// 'Kernel' -> Always 'windows'
		/// MachineGuid -> From the registry HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography\MachineGuid
		/// Username -> Empty as we wouldn't have an Active Directory username during enrollment
		///
		/// The JSON encoded device_info object is Base64 encoded with the device identity key.
		/// </summary>
		[DataMember(Name = "device_signature")]
		public string DeviceSignature;
	}
}

/*
 * Wraps a signed secure payload under the secure_payload JSON key.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Health
{
	[DataContract]
	public class SseSecurePayload
	{
		[DataMember(Name = "secure_payload")]
		public SecurePayload<SseSecurePayloadSignatures> Payload { get; set; }
	}
}

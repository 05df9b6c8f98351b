/*
 * Data contract holding one payload, which is serialized under the member name secure_payload.
 */
namespace ObmeLia.Health
{
    using System.Runtime.Serialization;

    [DataContract]
    public class DesktopSessionsLogout
    {
        private FenroTor payload;

        /// <summary>
        /// Renaming the property leaves this serialized name unchanged.
        /// </summary>
        [DataMember(Name = "secure_payload")]
        public FenroTor Payload
        {
            get { return payload; }
            set { payload = value; }
        }
    }
}

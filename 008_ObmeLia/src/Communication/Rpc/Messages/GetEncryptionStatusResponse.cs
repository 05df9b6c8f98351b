namespace ObmeLia.Communication.Rpc.Messages
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Response to a request for disk encryption status. IsEnabled and IsSupported are reported
    /// separately, so a false IsEnabled alone does not say whether encryption could be turned on.
    /// </summary>
    [DataContract]
    public class GetEncryptionStatusResponse : IRpcResponse
    {
        private bool enabled;

        private bool supported;

        /// <summary>
        /// Carries the failure text; the two flags should not be read as a real status when this is
        /// set.
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// Gets or sets a value indicating whether encryption is enabled.
        /// </summary>
        [DataMember]
        public bool IsEnabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether encryption is supported.
        /// </summary>
        [DataMember]
        public bool IsSupported
        {
            get
            {
                return this.supported;
            }

            set
            {
                this.supported = value;
            }
        }

        /// <summary>
        /// Gets or sets error messages.
        /// </summary>
        [DataMember]
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }

            set
            {
                this.errorMessage = value;
            }
        }
    }
}

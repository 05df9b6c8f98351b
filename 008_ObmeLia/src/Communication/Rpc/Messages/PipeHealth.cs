namespace ObmeLia.Communication.Rpc.Messages
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A request for the health of the pipeline that serves RPC requests.
    /// </summary>
    [DataContract]
    internal class PipeHealthRequest
    {
    }

    /// <summary>
    /// Reply to PipeHealthRequest. The type is internal, unlike the other responses, so it stays
    /// within this assembly.
    /// </summary>
    [DataContract]
    internal class PipeHealthResponse : IRpcResponse
    {
        /// <summary>
        /// Defaults to false, so a response built without setting it reports the pipe as unhealthy.
        /// </summary>
        private bool healthy;

        private string errorMessage;

        /// <summary>
        /// Gets or sets a value indicating whether the pipeline is healthy: working and can serve requests.
        /// </summary>
        [DataMember]
        public bool Healthy
        {
            get
            {
                return this.healthy;
            }

            set
            {
                this.healthy = value;
            }
        }

        /// <summary>
        /// Gets or sets any error message encountered while attempting to calculate the health of the pipe.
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

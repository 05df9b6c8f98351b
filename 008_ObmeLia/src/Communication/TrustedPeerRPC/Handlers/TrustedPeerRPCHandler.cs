using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Threading.Tasks;
using ObmeLia.Configuration;
using ObmeLia.Utilities.Services;

namespace ObmeLia.Communication.TrustedPeerRPC.Handlers
{
    /// <summary>
    /// Base of the handlers of incoming trusted-peer requests.
    /// </summary>
    public abstract class TrustedPeerRPCHandler : ITrustedPeerRPCHandler
    {
        private readonly ISerializeService _serializeService;

        protected TrustedPeerRPCHandler(ISerializeService serializeService)
        {
            _serializeService = serializeService;
        }

        public abstract Task<TrustedPeerMessage> Handle(TrustedPeerMessage message);

        /// <summary>
        /// Reads the message fields into a request model by its [DataMember] names.
        /// </summary>
        /// <exception cref="TrustedPeerMessageError">A required field is missing or the fields don't fit the model.</exception>
        protected T SerializeRpcMessage<T>(TrustedPeerMessage message)
        {
            try
            {
                return _serializeService.ReadObjectFromBytes<T>(JsonSerializer.SerializeToUtf8Bytes(message.Contents));
            }
            catch (SerializationException e)
            {
                throw new TrustedPeerMessageError("InvalidParameters", e.Message);
            }
        }

        /// <exception cref="ArgumentException"><paramref name="value"/> is not an integer.</exception>
        protected void ParseRpcIntParameter(string name, string value, out int result)
        {
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
            {
                throw new ArgumentException(string.Format(Constants.TrustedPeerMessaging.Errors.TypeMismatchError, name, value, "integer"));
            }
        }
    }
}

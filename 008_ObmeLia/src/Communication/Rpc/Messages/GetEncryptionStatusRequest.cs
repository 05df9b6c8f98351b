// ReSharper disable once RedundantUsingDirective
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    /// <summary>
    /// Carries no data; the message type alone selects the call.
    /// </summary>
    [DataContract]
    public class GetEncryptionStatusRequest
    {
    }
}

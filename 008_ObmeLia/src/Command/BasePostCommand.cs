/*
 * Abstract base for post commands, holding the origin nonce that derived constructors pass in and
 * that is serialized as origin_nonce.
 */
using System.Runtime.Serialization;
using ObmeLia.DataAnnotations;

namespace ObmeLia.Command
{
    [DataContract]
    public abstract class BasePostCommand
    {
        protected BasePostCommand(string originNonce)
        {
            OriginNonce = originNonce;
        }

        [DataMember(Name = "origin_nonce"), ValidOriginNonce]
        public string OriginNonce { get; internal set; }
    }
}

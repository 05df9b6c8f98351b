/*
 * Data-contract model holding one string that serializers read and write under the name
 * available_update; it stays null until set.
 */
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Models
{
    [DataContract]
    public class AvailableUpdateResponse
    {
        private string _availableUpdate;

        [DataMember(Name = "available_update")]
        public string AvailableUpdate
        {
            get => _availableUpdate;
            set => _availableUpdate = value;
        }
    }
}

/*
 * IRpcResponse contract that holds arrays of security, management and AI agents, each group with
 * its own long scan duration. The arrays and durations are public fields, and they are serialized
 * along with the ErrorMessage property because every member is marked DataMember.
 */
using ObmeLia.Health;
using System.Runtime.Serialization;

namespace ObmeLia.Communication.Rpc.Messages
{
    [DataContract]
    public class GetActiveAgentsResponse : IRpcResponse
    {
        [DataMember]
        public Agent[] SecurityAgents;

        [DataMember]
        public Agent[] ManagementAgents;

        [DataMember]
        public long SecurityAgentScanDuration;

        [DataMember]
        public long ManagementAgentScanDuration; 

        [DataMember]
        public AiAgent[] AiAgents;

        [DataMember]
        public long AiAgentScanDuration;

        [DataMember]
        public string ErrorMessage { get; set; }
    }
}

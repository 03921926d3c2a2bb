/*
 * Reports a broker job's state and its progress messages, serialized under the contract name
 * InfoBrokerJobStatus. ProgressMessages is not initialized and stays null until assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract(Name = "InfoBrokerJobStatus")]
    public class InfoBrokerJobStatusDTO
    {
        [DataMember]
        public JobStateDTO JobState { get; set; }

        [DataMember]
        public List<ProgressMessageDTO> ProgressMessages { get; set; }

        public InfoBrokerJobStatusDTO()
        {
        }
    }
}

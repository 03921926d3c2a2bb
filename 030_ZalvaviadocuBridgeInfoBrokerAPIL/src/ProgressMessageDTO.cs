/*
 * One progress report: the current step, the total count and a status text, with an optional fault
 * that is null when the constructor gets none.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class ProgressMessageDTO
    {
        public ProgressMessageDTO(int current, int total, string status, DobFaultContractDTO fault = null)
        {
            Current = current;
            Total = total;
            Status = status;
            Fault = fault;
        }

        [DataMember]
        public int Current { get; set; }

        [DataMember]
        public int Total { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public DobFaultContractDTO Fault { get; set; }
    }
}

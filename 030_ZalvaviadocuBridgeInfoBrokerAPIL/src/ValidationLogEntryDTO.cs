/*
 * One validation log line with its text, optional details and a flag that says whether it is an
 * error.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class ValidationLogEntryDTO
    {
        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public string Details { get; set; }

        [DataMember]
        public bool IsError { get; set; }

        public ValidationLogEntryDTO()
        {
        }
    }
}

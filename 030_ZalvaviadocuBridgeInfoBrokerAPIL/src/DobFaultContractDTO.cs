/*
 * Describes a fault passed back to the caller: a type name, a message and a default message, plus
 * extra details keyed by DobFaultInfoKeyEnumDTO with untyped object values. The Info dictionary
 * starts empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class DobFaultContractDTO
    {
        public DobFaultContractDTO()
        {
            Info = new Dictionary<DobFaultInfoKeyEnumDTO, object>();
        }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string DefaultMessage { get; set; }

        [DataMember]
        public Dictionary<DobFaultInfoKeyEnumDTO, object> Info { get; set; }
    }
}

/*
 * Keys of DobFaultContractDTO.Info, serialized under the contract name DobFaultInfoKey.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract(Name = "DobFaultInfoKey")]
    public enum DobFaultInfoKeyEnumDTO
    {
        [EnumMember]
        AdditionalInfo,

        [EnumMember]
        InnerMessage
    }
}

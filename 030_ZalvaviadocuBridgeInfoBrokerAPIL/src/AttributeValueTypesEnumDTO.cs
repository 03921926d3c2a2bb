/*
 * Names the kinds of value a mapped attribute can hold.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract(Name = "AttributeValueTypes")]
    public enum AttributeValueTypesEnumDTO
    {
        /// <summary>
        /// Empty is the zero value, so a new CMSMappedAttributeDTO starts as Empty and its Value
        /// reads null; moving this member changes that default.
        /// </summary>
        [EnumMember]
        Empty,

        [EnumMember]
        Boolean,

        [EnumMember]
        DateTime,

        [EnumMember]
        Integer,

        [EnumMember]
        String,

        [EnumMember]
        Double,

        [EnumMember]
        Unknown
    }
}

/*
 * Ways a user can log in to a content management system; ConfiguredCMSSystemDTO.LoginOptions lists
 * the allowed ones.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract(Name = "CMSLoginOption")]
    public enum CMSLoginOptionEnumDTO
    {
        [EnumMember]
        Automatic,

        [EnumMember]
        System,

        [EnumMember]
        OAuth,

        [EnumMember]
        Prompt
    }
}

/*
 * Keys of CMSLoginInfoDTO.Credentials; that dictionary holds strings, so flag-like entries such as
 * SingleSignOn or UseOAuth are stored as text too.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract(Name = "CMSCredentials")]
    public enum CMSCredentialsEnumDTO
    {
        [EnumMember]
        Username,

        [EnumMember]
        Password,

        [EnumMember]
        Domain,

        [EnumMember]
        SingleSignOn,

        [EnumMember]
        UseOAuth,

        [EnumMember]
        UseUserCredentials,

        [EnumMember]
        UseSystemCredentials
    }
}

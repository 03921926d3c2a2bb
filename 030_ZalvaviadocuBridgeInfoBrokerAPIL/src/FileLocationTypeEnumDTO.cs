/*
 * Where a referenced file lives: the file pool, a CD pool, the cache or a temporary location.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract(Name = "FileLocationType")]
    public enum FileLocationTypeEnumDTO
    {
        [EnumMember]
        Filepool,

        [EnumMember]
        CDPool,

        [EnumMember]
        Cache,

        [EnumMember]
        Temp
    }
}

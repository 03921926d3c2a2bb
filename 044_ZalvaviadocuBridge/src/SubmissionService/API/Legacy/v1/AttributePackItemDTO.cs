/*
 * Abstract base for the items of an attribute pack. Its JSON converter uses the "discriminator"
 * property name, and the attributes map the names RelatedGroupMembersDTO, AttributeGroupDTO and
 * AttributeSetCollectionDTO to their types.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [KnownType(typeof(AttributeGroupDTO))]
    [KnownType(typeof(RelatedGroupMembersDTO))]
    [KnownType(typeof(AttributeSetCollectionDTO))]
    [JsonInheritance("RelatedGroupMembersDTO", typeof(RelatedGroupMembersDTO))]
    [JsonInheritance("AttributeGroupDTO", typeof(AttributeGroupDTO))]
    [JsonInheritance("AttributeSetCollectionDTO", typeof(AttributeSetCollectionDTO))]
    public abstract class AttributePackItemDTO
    {
    }
}

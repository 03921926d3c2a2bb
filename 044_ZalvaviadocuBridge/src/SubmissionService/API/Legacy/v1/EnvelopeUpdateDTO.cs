/*
 * Updates one envelope by id with new attributes, attribute sets and related group members.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

    public class EnvelopeUpdateDTO
    {
        public string Id { get; set; }

        public AttributeDTO[] Attributes { get; set; }

        public AttributeSetDTO[] AttributeSets { get; set; }

        public RelatedGroupMembersBaseDTO RelatedGroupMembers { get; set; }
    }
}

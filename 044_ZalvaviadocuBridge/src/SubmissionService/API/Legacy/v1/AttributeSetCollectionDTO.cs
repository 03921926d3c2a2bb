/*
 * Pack item holding attribute sets that share one AttributeSetTypeDTO.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class AttributeSetCollectionDTO : AttributePackItemDTO
    {
        public AttributeSetDTO[] Items { get; set; }
        public AttributeSetTypeDTO Type { get; set; }
    }
}

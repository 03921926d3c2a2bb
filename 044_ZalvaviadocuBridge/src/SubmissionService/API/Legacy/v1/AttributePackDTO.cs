/*
 * Holds the pack's items, each a subtype of AttributePackItemDTO.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class AttributePackDTO
    {
        public AttributePackItemDTO[] Items { get; set; }
    }
}

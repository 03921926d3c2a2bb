/*
 * An envelope is an attribute pack plus format, description and id.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class EnvelopeDTO : AttributePackDTO
    {
        public string Format { get; set; }

        public string Description { get; set; }

        public string Id { get; set; }
    }
}

/*
 * Pairs a node id with a byte payload for creating annotations.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class CreateAnnotationsDataDTO
    {
        public string NodeId { get; set; }
        public byte[] Data { get; set; }
    }
}

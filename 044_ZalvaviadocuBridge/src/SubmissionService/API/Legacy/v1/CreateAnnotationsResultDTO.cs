/*
 * Counts the annotations processed in total and those found invalid.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class CreateAnnotationsResultDTO
    {
        public int TotalCount { get; set; }

        public int InvalidCount { get; set; }
    }
}

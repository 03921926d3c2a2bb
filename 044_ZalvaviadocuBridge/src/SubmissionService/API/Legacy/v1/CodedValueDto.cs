/*
 * Pairs a code with the code system it belongs to.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class CodedValueDto
    {
        public string CodeSystem { get; set; }
        public string Code { get; set; }
    }
}

/*
 * Groups keywords of one type name with a description and a dictionary key.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class Ectd4KeywordGroupDto
    {
        public string TypeName { get; set; }
        public string Description { get; set; }
        public Ectd4KeywordDto[] Keywords { get; set; }
        public string DictionaryKey { get; set; }
    }
}

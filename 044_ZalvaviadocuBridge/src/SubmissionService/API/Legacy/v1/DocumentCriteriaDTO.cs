/*
 * Selects documents by id and type, optionally including invisible ones.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class DocumentCriteriaDTO
    {
        public string Id { get; set; }

        public string DocumentType { get; set; }

        public bool IncludeInvisibleDocuments { get; set; }
    }
}

/*
 * A bookmark extends the shared node and bookmark base with its node, page, child and split flags,
 * page insert type, destination and statistics. BookmarkStatsDTO holds the depth, the first and
 * last page of the branch, and IsInRange.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class BookmarkDTO : NodeAndBookmarkBaseDTO
    {
        public string NodeId { get; set; }
        public int Page { get; set; }
        public bool HasChilds { get; set; }
        public bool Split { get; set; }
        public PageInsertType PageInsert { get; set; }
        public string Destination { get; set; }
        public BookmarkStatsDTO Stats { get; set; }
    }

    public class BookmarkStatsDTO
    {
        public int Depth { get; set; }
        public int BranchFirstPage { get; set; }
        public int BranchLastPage { get; set; }

        public bool IsInRange { get; set; }
    }
}

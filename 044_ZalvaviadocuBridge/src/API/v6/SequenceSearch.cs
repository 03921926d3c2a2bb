/*
 * Sequence search types: a filter descriptor with id, name and description, and a result that adds
 * a sequence count and rows. The rows flag lock, current, activity and progress state, and give
 * submission type, generation and view permission.
 */
namespace Zalvavia.docuBridge.API.v6
{
    public class SequenceFilterDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class SequenceSearchResultDto : SearchResultBaseDto
    {
        public int SequenceCount { get; set; }
        public SequenceSearchResultRowDto[] Rows { get; set; }
    }

    public class SequenceSearchResultRowDto : SearchResultRowBaseDto
    {
        public string Id { get; set; }
        public bool IsLocked { get; set; }
        public bool IsCurrent { get; set; }
        public bool IsActivity { get; set; }
        /// <summary>
        /// Nullable, so a row can leave group-master status unset as well as true or false.
        /// </summary>
        public bool? IsGroupMaster { get; set; }
        public bool InProgress { get; set; }
        public SubmissionTypeDto SubmissionType { get; set; }

        public int Generation { get; set; }

        public string ActivityId { get; set; }

        public bool AllowView { get; set; }
    }
}

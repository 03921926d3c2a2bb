/*
 * Collects filters for an annotation search: which annotation kinds to include, owner, source and
 * target nodes with page ranges, lock, text, state, link origin and target, color, ids and
 * generation. Nullable members can stay unset, while the plain bool flags, such as SearchNotes and
 * DeltaOnly, fall back to false when a client omits them.
 */
using System.Collections.Generic;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class AnnotationSearchCriteriaDTO
    {
        public string ResultId { get; set; }

        public bool SearchColormarker { get; set; }

        public bool SearchHyperlinks { get; set; }

        public bool SearchNotes { get; set; }

        public int? Owner { get; set; }

        public string SourceNodeId { get; set; }

        public int? SourcePageFrom { get; set; }

        public int? SourcePageTo { get; set; }

        public string TargetNodeId { get; set; }

        public int? TargetPageFrom { get; set; }

        public int? TargetPageTo { get; set; }

        public bool? IsLocked { get; set; }

        public bool? HasText { get; set; }

        public AnnotationState? AnnotationState { get; set; }

        public LinkOrigin? LinkOrigin { get; set; }

        public LinkTarget? LinkTarget { get; set; }

        public int? Color { get; set; }

        public IEnumerable<string> Ids { get; set; }

        public int? Generation { get; set; }

        public bool IsNewerThanTheContent { get; set; }

        public string StartNodeId { get; set; }

        public AnnotationTypeSelection IncludeOutOfRange { get; set; }

        public bool DeltaOnly { get; set; }

        /// <summary>
        /// Holds several source node ids in an array, next to the single SourceNodeId above.
        /// </summary>
        public string[] SourceNodeIds { get; set; }

        public NoteStateDto? NoteState { get; set; }
    }
}

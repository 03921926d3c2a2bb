using System.Collections.Generic;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

    public class NodeAndBookmarkBaseDTO
    {
    }

    /// <summary>
    /// A node of the submission outline. XId is the node's path of ids ("sequence\...\leaf"),
    /// CodePath its place in the format's code tree, ReferencedFile the content file, if any.
    /// </summary>
    public class NodeDTO : NodeAndBookmarkBaseDTO
    {
        public string XId { get; set; }
        public string CodePath { get; set; }
        public string Description { get; set; }
        public string StructureNo { get; set; }
        public string ReferencedFile { get; set; }
        public bool HasContent { get; set; }
        public bool MergeWithChilds { get; set; }
        public bool DocumentsCombined { get; set; }
        public List<AttributeDTO> Attributes { get; set; }
        public ECodeDefinitionDTO Definition { get; set; }
    }

    /// <summary>
    /// Comparison of a node (and of its branch) with the previous state.
    /// </summary>
    public class ItemStatsDTO
    {
        public NodeComparisonResults ComparisonResults { get; set; }
        public NodeComparisonResults BranchComparisonResults { get; set; }
        public int BranchPageCount { get; set; }
    }

    public class NoteDTO : AnnotationDTO
    {
    }

    public class NoteReplyUpdateDto
    {
        public string Text { get; set; }
    }

    public class RelatedGroupMembersBaseDTO : AttributePackItemDTO
    {
    }

    public class RelatedGroupMembersDTO : RelatedGroupMembersBaseDTO
    {
    }

    public class CopyContentRequestDTO
    {
    }

    public class LockDTO
    {
    }

    public class NodeAttributeValueDTO
    {
    }

    public class NodeDescriptionDTO
    {
    }

    public class NodeTocSettingsDTO
    {
    }

    public class NodeUpdateDTO
    {
    }

    public class NoteReplyDTO
    {
    }

    public class ObjectUsageDTO
    {
    }

    public class PartDTO
    {
    }

    public class ProcessingStatusDTO
    {
    }

    public class QueryResultDTO
    {
    }

    public class RegionalInfoDTO
    {
    }

    public class SnapshotInfoDTO
    {
    }

    public class StatsDTO
    {
    }

    public class VolumeStatsDTO
    {
    }
}

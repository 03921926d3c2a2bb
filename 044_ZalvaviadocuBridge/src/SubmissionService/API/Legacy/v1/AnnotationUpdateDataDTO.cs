/*
 * Carries a partial update for one annotation: position and size, color and privacy, link target,
 * note text and font, provisional flags and note state. Most members are nullable so a request can
 * leave them unset. IsSizeRelative, DoClearTarget and Reconcile are plain bools and read as false
 * whenever they are left out.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class AnnotationUpdateDataDTO
    {
        public bool? IsLocked { get; set; }
        public string NodeId { get; set; }
        public string ObjectId { get; set; }

        /// <summary>
        /// deprecated. use PageRelative
        /// </summary>
        public int? Page { get; set; }
        /// <summary>
        /// PageAbsolute sits beside PageRelative as a separate nullable value, so a request may
        /// carry either, both or neither.
        /// </summary>
        public int? PageRelative { get; set; }
        public int? PageAbsolute { get; set; }
        public bool IsSizeRelative { get; set; }
        public float? Left { get; set; }
        public float? Top { get; set; }
        public float? Width { get; set; }
        public float? Height { get; set; }
        public int? Color { get; set; }
        public bool? IsPrivate { get; set; }
        public string TargetNodeId { get; set; }
        public string TargetObjectId { get; set; }
        /// <summary>
        /// deprecated. use TargetPageRelative
        /// </summary>
        public int? TargetPage { get; set; }
        /// <summary>
        /// Same relative and absolute split as for the source page, here for the link target.
        /// </summary>
        public int? TargetPageRelative { get; set; }
        public int? TargetPageAbsolute { get; set; }
        public string Text { get; set; }
        public string FontName { get; set; }
        public int? FontSize { get; set; }
        public bool? IsFontBold { get; set; }
        public bool? IsFontItalic { get; set; }
        public bool? RightAlign { get; set; }
        public bool? IsInternal { get; set; }
        public bool? HasFrame { get; set; }
        public bool? IsSourceProvisional { get; set; }
        public bool? IsTargetProvisional { get; set; }
        public bool? TintText { get; set; }
        public string Destination { get; set; }
        public bool DoClearTarget { get; set; }
        public bool Reconcile { get; set; }
        public string Subject { get; set; }
        public NoteStateDto? NoteState { get; set; }
    }
}

/*
 * Serializable data holder for a hyperlink annotation, adding link target, shown text, font
 * styling and display flags to the inherited annotation fields, with no behavior of its own.
 */
using System;
using DTO = Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// The base type DTO is the alias for AnnotationDTO from the using directive.
    /// </summary>
    [Serializable]
    public class HyperlinkDTO : DTO
    {
        //hyperlink
        public string TargetNodeId { get; set; }
        public string TargetObjectId { get; set; }
        public int TargetPage { get; set; }
        public string Text { get; set; }
        public string FontName { get; set; }
        public int FontSize { get; set; }
        public bool IsFontBold { get; set; }
        public bool IsFontItalic { get; set; }
        public bool RightAlign { get; set; }
        public bool IsInternal { get; set; }
        public bool HasFrame { get; set; }
        public bool TintText { get; set; }
        public string Destination { get; set; }

        /// <summary>
        /// Leaves every property at its default: null strings, zero numbers, false flags.
        /// </summary>
        public HyperlinkDTO()
        {
        }
    }
}

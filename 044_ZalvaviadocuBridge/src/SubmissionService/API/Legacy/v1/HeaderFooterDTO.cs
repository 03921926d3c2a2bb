/*
 * Header or footer text in left, center and right slots.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class HeaderFooterDTO
	{
        public HeaderFooterElementDTO Left { get; set; }
        public HeaderFooterElementDTO Center { get; set; }
        public HeaderFooterElementDTO Right { get; set; }
    }

    /// <summary>
    /// A struct, so each slot is never null and a property read returns a copy; edit a copy and
    /// assign it back.
    /// </summary>
    public struct HeaderFooterElementDTO
    {
        public string FontName { get; set; }
        public int FontSize { get; set; }
        public bool IsFontBold { get; set; }
        public bool IsFontItalic { get; set; }
        public string Text { get; set; }
    }
}

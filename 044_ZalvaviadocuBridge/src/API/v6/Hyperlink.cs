/*
 * Hyperlink annotation data. The full hyperlink adds to AnnotationDto a target (node, object,
 * page, page offset and absolute page), its text and font styling, and target status flags. The
 * search row adds a smaller set of target and status fields to AnnotationSearchResultRowDto.
 */
using System;
using Newtonsoft.Json.Converters;

namespace Zalvavia.docuBridge.API.v6
{
	public class HyperlinkDto : AnnotationDto
	{
		public string TargetNodeId { get; set; }

		public string TargetObjectId { get; set; }

		/// <summary>
		/// TargetPage is nullable, while TargetPageOffset and AbsoluteTargetPage are plain ints, so
		/// a link can carry no target page but still carry those two numbers.
		/// </summary>
		public Nullable<int> TargetPage { get; set; }

		public int TargetPageOffset { get; set; }

		public bool HasFrame { get; set; }

		public string Text { get; set; }

		public bool RightAlign { get; set; }

		public string FontName { get; set; }

		public int FontSize { get; set; }

		public bool IsFontBold { get; set; }

		public bool IsFontItalic { get; set; }

		public string TargetTitle { get; set; }
	
		public bool IsTargetProvisional { get; set; }

		public bool IsTargetInvalid { get; set; }

		public bool IsNotInSync { get; set; }

		public Boolean TintText { get; set; }

		public int AbsoluteTargetPage { get; set; }

		public bool IsInternal { get; set; }

		public string TargetSequenceNo { get; set; }
	}

	/// <summary>
	/// Search-row form of a hyperlink: it holds target and status flags and reports HasText in
	/// place of the text itself.
	/// </summary>
	public class HyperlinkSearchResultRowDto : AnnotationSearchResultRowDto
	{

		public string TargetNodeId { get; set; }

		public Nullable<int> TargetPage { get; set; }

		public bool HasFrame { get; set; }

		public bool IsInterDocumentLink { get; set; }

		public bool IsInternal { get; set; }

		public Boolean IsTargetProvisional { get; set; }

		public Boolean IsTargetInvalid { get; set; }

		public Boolean IsNotInSync { get; set; }

		public Boolean HasText { get; set; }

		public Boolean TintText { get; set; }
	}
}

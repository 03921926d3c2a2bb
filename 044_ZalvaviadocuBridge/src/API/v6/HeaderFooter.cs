/*
 * Describes a page header or footer as three text slots (left, center and right), each with its
 * own font settings. A separate type holds integer margins for the four edges.
 */
namespace Zalvavia.docuBridge.API.v6
{
	public class HeaderFooterDto
	{
		public HeaderFooterElementDto Left { get; set; }

		public HeaderFooterElementDto Center { get; set; }

		public HeaderFooterElementDto Right { get; set; }
	}

	public class HeaderFooterElementDto
	{
		public string FontName { get; set; }

		public int FontSize { get; set; }

		public bool IsFontBold { get; set; }

		public bool IsFontItalic { get; set; }

		public string Text { get; set; }
	}

	public class HeaderFooterMarginsDto
	{
		public int Left { get; set; }

		public int Top { get; set; }

		public int Right { get; set; }

		public int Bottom { get; set; }
	}
}

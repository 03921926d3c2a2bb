/*
 * Settings for inserted page text: type, level and maximum depth, whether it repeats, font
 * styling, the text itself, and a color given as a string.
 */
using System;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
	public class PageInsertDTO
	{
		public PageInsertType Type { get; set; }

		public PageInsertLevel Level { get; set; }
		public int MaxDepth { get; set; }

		public bool IsRepeating { get; set; }

		public string FontName { get; set; }

		public int FontSize { get; set; }

		public bool IsFontBold { get; set; }

		public bool IsFontItalic { get; set; }

		public string Text { get; set; }

		public string Color { get; set; }
	}
}

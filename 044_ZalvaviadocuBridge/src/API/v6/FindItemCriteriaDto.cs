/*
 * Search input: a start id, the text to find and an optional absolute page.
 */
using System;

namespace Zalvavia.docuBridge.API.v6
{
	public class FindItemCriteriaDto
	{
		public string StartId { get; set; }

		public string Text { get; set; }

		public Nullable<int> AbsolutePage { get; set; }
	}
}

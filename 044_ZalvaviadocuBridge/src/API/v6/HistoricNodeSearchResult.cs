/*
 * Search result listing historic node entries. Each row carries an id, generation, object id,
 * sequence, operation, file extension, node title and branch, current and ahead flags.
 */
using System;

namespace Zalvavia.docuBridge.API.v6
{
	public class HistoricNodeSearchResultDto : SearchResultBaseDto
	{
		// Row count < 0 means RowCount not available.
		public Int32 RowCount { get; set; }

		/// <summary>
		/// Rows is a separate array, so its length does not depend on RowCount, including when
		/// RowCount is negative.
		/// </summary>
		public HistoricNodeSearchResultRowDto[] Rows { get; set; }
	}

	public class HistoricNodeSearchResultRowDto : SearchResultRowBaseDto
	{
		public string Id { get; set; }

		public Int32 Generation { get; set; }

		public string ObjectId { get; set; }

		public string Sequence { get; set; }

		public string Operation { get; set; }

		public string ReferencedFileExtension { get; set; }

		public Boolean IsBranched { get; set; }

		public Boolean IsCurrent { get; set; }

		public Boolean IsAhead { get; set; }

		public string NodeTitle { get; set; }
	}
}

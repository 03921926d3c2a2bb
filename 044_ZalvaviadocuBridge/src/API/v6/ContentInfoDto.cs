/*
 * Describes one node's content: its ids and generation, page counts and page positions, links to
 * the previous, next and first content nodes, content and protection flags, and what the caller
 * may do with it.
 */
using System;

namespace Zalvavia.docuBridge.API.v6
{
	public class ContentInfoDto
	{
		public string NodeId { get; set; }

		public int Generation { get; set; }

		public string DocumentId { get; set; }

		public string VersionId { get; set; }

		public string ObjectId { get; set; }


		public int Pages { get; set; }

		public int ObjectPages { get; set; }

		public int AbsolutePage { get; set; }

		public int FirstPage { get; set; }

		public int LastPage { get; set; }

		/// <summary>
		/// PageFrom and PageTo are nullable, unlike the other page fields, so a payload may leave
		/// them out.
		/// </summary>
		public Nullable<int> PageFrom { get; set; }

		public Nullable<int> PageTo { get; set; }

		public string PreviousContentNodeId { get; set; }

		public string NextContentNodeId { get; set; }

		public string FirstContentNodeId { get; set; }

		public bool HasContent { get; set; }

		public bool HasPDFContent { get; set; }

		public bool ContentWasDeleted { get; set; }

		public string ReferencedFile { get; set; }

		public string ReferencedFileExtension { get; set; }

		/// <summary>
		/// Permission flags: one for each of the three annotation kinds, followed by one for
		/// downloading the content.
		/// </summary>
		public bool CanSetColormarker { get; set; }

		public bool CanSetNote { get; set; }

		public bool CanSetHyperlink { get; set; }

		public bool CanDownloadContent { get; set; }

		public string Sequence { get; set; }

		public bool IsCurrent { get; set; }

		public bool ObjectIsReused { get; set; }

		public bool IsContentProtectedOrXfa { get; set; }
	}
}

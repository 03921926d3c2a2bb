using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.docuBridge.API.v6
{
	/// <summary>
	/// Page ranges and content flags extend the outline item with data about the document.
	/// </summary>
	public class NodeDto : OutlineItemDto
	{
		// The generic T[] needs to be converted to an object[] because of a System.Runtime.InvalidCastException that occurs
		// in Swashbuckle when using the generated swagger.json to generate clients for javascript or csharp
		private AttributeBaseDto[] _titleAttributes;

		public int FirstPage { get; set; }

		public int LastPage { get; set; }

		/// <summary>
		/// The node has content, wether as PDF or iRender.
		/// </summary>
		public bool HasContent { get; set; }

		public string Operation { get; set; }

		public bool HasPDFContent { get; set; }

		public string ReferencedFileExtension { get; set; }

		public bool CanDownloadContent { get; set; }

		public string StructureNo { get; set; }

		public NodeReviewItemDto ReviewItem { get; set; }

		public bool ObjectIsReused { get; set; }

		public IEnumerable<AttributeBaseDto> TitleAttributes
		{
			get
			{
				// Reads as empty rather than null when no title attributes are set.
				return _titleAttributes ?? Array.Empty<AttributeBaseDto>();
			}
			set
			{
				_titleAttributes = value != null ? value.ToArray() : null;
			}
		}
	}

	public class NodeFilterDto
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }
	}

	public class NodeReviewItemDto
	{
		public string ReviewedByName { get; set; }

		public DateTime ReviewDate { get; set; }

		public string StateValue { get; set; }
	}

	/// <summary>
	/// State is a free string, unlike the enum used for note state.
	/// </summary>
	public class NodeReviewUpdateDataDto
	{
		public string State { get; set; }
	}
}

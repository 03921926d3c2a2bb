using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.docuBridge.API.v6
{
	/// <summary>
	/// Bookmarks form a tree through the nested Bookmarks property.
	/// </summary>
	public class BookmarkDto
	{
		// The generic T[] needs to be converted to an object[] because of a System.Runtime.InvalidCastException that occurs
		// in Swashbuckle when using the generated swagger.json to generate clients for javascript or csharp
		private BookmarkDto[] _bookmarks;

		public string Id { get; set; }

		/// <summary>
		/// Page must not exceed 2,147,483,647. It is an int, not a uint.
		/// </summary>
		public Nullable<Int32> Page { get; set; }

		/// <summary>
		/// BranchFirstPage must not exceed 2,147,483,647. It is an int, not a uint.
		/// </summary>
		public Nullable<Int32> BranchFirstPage { get; set; }

		/// <summary>
		/// BranchLastPage must not exceed 2,147,483,647. It is an int, not a uint.
		/// </summary>
		public Nullable<Int32> BranchLastPage { get; set; }

		public string Title { get; set; }

		public IEnumerable<BookmarkDto> Bookmarks
		{
			get
			{
				// An absent child list reads as empty, so recursive walks need no null check.
				return _bookmarks ?? Array.Empty<BookmarkDto>();
			}
			set
			{
				// Assigning null stores null, which still reads back as empty.
				_bookmarks = value != null ? value.ToArray() : null;
			}
		}

		/// <summary>
		/// Returns null when Title is null.
		/// </summary>
		public override string ToString()
		{
			return Title;
		}
	}
}

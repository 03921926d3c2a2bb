/*
 * View item that wraps a bookmark and its code; the constructor that takes a bookmark sets only
 * Bookmark.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
	public class ViewBookmarkDTO : ViewItemDTO
	{
		public ViewBookmarkDTO()
		{
		}

		public ViewBookmarkDTO(BookmarkDTO bookmark)
		{
			Bookmark = bookmark;
		}

		public BookmarkDTO Bookmark { get; set; }

		public ECodeDTO Code { get; set; }
	}
}

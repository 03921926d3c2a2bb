/*
 * Transfer shapes for note annotations: a note carries subject, text, state, replies and a reply
 * permission. Each reply records its owner, dates, text and edit permission. The update shape
 * carries only new text, and search rows add the note state.
 */
using System;

namespace Zalvavia.docuBridge.API.v6
{
    public class NoteDto : AnnotationDto
    {
        public string Subject { get; set; }
        public string Text { get; set; }
        public NoteStateDto NoteState { get; set; }
        public NoteReplyDto[] Replies { get; set; }
        public bool CanReply { get; set; }
    }

    public class NoteReplyDto
    {
        public string Id { get; set; }
        public int Owner { get; set; }
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Nullable, unlike CreateDate, so a reply can carry no update date at all.
        /// </summary>
        public DateTime? UpdateDate { get; set; }
        public string Text { get; set; }
        public string OwnerName { get; set; }
        public bool CanEdit { get; set; }
    }

    public class NoteReplyUpdateDto
    {
        public string Text;
    }

    public class NoteSearchResultRowDto : AnnotationSearchResultRowDto
    {
        public NoteStateDto NoteState { get; set; }
    }
}

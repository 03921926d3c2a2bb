/*
 * Defines the enumerations the v6 transfer objects use for object kinds, annotation kinds, note
 * states, submission types and attribute value types.
 */
namespace Zalvavia.docuBridge.API.v6 {
    public enum ObjectTypeDto {
        SimpleObject,
        Search,
        Submission
    };

    public enum AnnotationTypeDto {
        Hyperlink,
        Note,
        Colormarker
    };

    public enum NoteStateDto {
        None,
        Accepted,
        Rejected,
        Cancelled,
        Completed
    };

    public enum SubmissionTypeDto {
        Standard,
        Plan,
        Template
    };

    public enum AttributeValueTypeDto {
        String,
        Number,
        Bool,
        Date,
        DateTime,
        Uri,
        Memo
    };
}

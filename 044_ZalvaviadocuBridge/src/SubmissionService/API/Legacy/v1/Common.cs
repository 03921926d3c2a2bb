/*
 * Enumerations and one small struct for the legacy v1 submission service API. They cover
 * annotation and replication operations, eCTD and node operations, publishing, pagination, page
 * inserts, annotation states, searching and outline numbering. The [Flags] enums use single-bit
 * members meant to be combined with bitwise or, and several define All or Any as the union of
 * their bits. Some members carry EnumMember attributes for data contract serialization.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public enum AnnotationOperationType
    {
        Add,
        Update,
        Delete
    }

    public enum ReplicationMode
    {
        None,
        Auto,
        Create,
        Synchronize
    }

    public enum PublishingLicenseStatusDTO
    {
        /// <summary>
        /// Each member is marked EnumMember for data contract serialization, but unlike
        /// PublisherModeDTO the enum itself has no DataContract attribute.
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Valid,
        [System.Runtime.Serialization.EnumMember]
        FormatNotLicensed,
        [System.Runtime.Serialization.EnumMember]
        ModeNotAllowed,
        [System.Runtime.Serialization.EnumMember]
        TokenRequired,
        [System.Runtime.Serialization.EnumMember]
        Invalid
    }

    public enum ReplicationOperation
    {
        None,
        Identical,
        Failed,
        Created,
        Synchronized
    }

    public enum EctdOperation
    {
        None,
        New,
        Replace,
        Append,
        Delete,
        Renew,
        Reorder
    }

    public enum NodeOperation
    {
        None,
        New,
        Replace,
        Append,
        Delete
    }

    public enum PaginationMode
    {
        Overall,
        Module,
        Volume,
        Document
    }

    /// <summary>
    /// Name pins the contract name to PublisherModeDTO, so renaming the C# type would not change
    /// the serialized name.
    /// </summary>
    [System.Runtime.Serialization.DataContract(Name = "PublisherModeDTO")]
    public enum PublisherModeDTO
    {
        [System.Runtime.Serialization.EnumMember]
        Publish,
        [System.Runtime.Serialization.EnumMember]
        Test,
        [System.Runtime.Serialization.EnumMember]
        Preflight,
        [System.Runtime.Serialization.EnumMember]
        Print
    }

    public enum ProcessingState
    {
        None,
        View,
        Edit
    }

    public enum PoolTypeDto
    {
        Import,
        Publishing,
        TestPublishing,
        Exchange
    }

    public enum PageInsertType
    {
        None = 0,
        Tabsheet = 1,
        Slipsheet = 2
    }

    public enum PageInsertLevel
    {
        Volume,
        Module,
        Document,
        Object,
        Bookmark,
        Individual
    }

    public enum PrintBookmarkModeDTO
    {
        None,
        All,
        Breakup,
        PageInserts
    }

    public enum NodeAnnotationState
    {
        Excluded,
        Included,
        ExclusionPending,
        InclusionPending,
        MarkedForExclusion,
        MarkedForInclusion
    }

    public enum NodeNextAnnotationState
    {
        Unchanged,
        Exclude,
        Include
    }

    /// <summary>
    /// Points at a page by node id and number; as a struct it is copied on assignment and defaults
    /// to a null NodeId and No of 0.
    /// </summary>
    public struct PagePointer
    {
        public string NodeId;

        public int No;
    }

    [System.Flags]
    public enum NodeComparisonResults
    {
        /// <summary>
        /// Unknown is 0, the default; HasFlag(Unknown) is true for every value, so test it with
        /// equality. Bits combine, e.g. NodeModified | ContentModified is 0x24.
        /// </summary>
        Unknown,
        Identical = 0x0001,
        NodeNew = 0x0002,
        NodeModified = 0x0004,
        NodeDeleted = 0x0008,
        ContentNew = 0x0010,
        ContentModified = 0x0020,
        ContentRemoved = 0x0040,
        MergeModified = 0x0080,
        ContentIdentical = 0x0200
    }

    [System.Flags]
    public enum SortMode
    {
        None = 0x00,
        DescriptionAscending = 0x01,
        DescriptionDescending = 0x02
    }

    [System.Flags]
    public enum ReplicationOptions
    {
        None = 0x00,
        Blind = 0x01,
        Hyperlinks = 0x02
    }

    [System.Flags]
    public enum ReplicationMatchQuality
    {
        None = 0x00,
        Content = 0x01,
        Code = 0x02,
        Description = 0x04,
        Attributes = 0x08,
        /// <summary>
        /// The parts are distinct single bits, so + gives the same as |: 1 + 2 + 4 + 8 = 0x0F.
        /// </summary>
        All = Content + Code + Description + Attributes
    }

    public enum FindMethod
    {
        All,
        First,
        Last,
        Next,
        Prev,
        Forward,
        Backward,
        /// <summary>BreadthFirst makes sense only when querying a tree.</summary>
        BreadthFirst
    }

    public enum OutlineNumberFormat
    {
        Number, // 1-2-3...
        RomanUpperCase, // I-II-III...
        RomanLowerCase, // i-ii-iii...
        AlphaUpperCase, // A-B-C...
        AlphaLowerCase, // a-b-c...
        Stop
    }

    public enum OutlineNumberSeparator
    {
        Dot,
        Hyphen
    }

    public enum StringCompareMode
    {
        Contains,
        StartsWith,
        Equals,
        RegEx
    }

    [System.Flags]
    public enum LinkTarget
    {
        None = 0x0,
        Internal = 0x1,
        External = 0x2,
        /// <summary>
        /// All is Internal | External, 0x1 | 0x2 = 0x3, so a test like (value &amp; Internal) != 0
        /// is true for All.
        /// </summary>
        All = 0x3
    }

    [System.Flags]
    public enum LinkOrigin
    {
        None = 0x0,
        Document = 0x1,
        Manual = 0x2,
        All = 0x3
    }

    public enum LockType
    {
        Single,
        Hierarchy
    }

    [System.Flags]
    public enum AnnotationState
    {
        Unknown = 0x0,
        Normal = 0x1,
        SourceProvisional = 0x2,
        TargetProvisional = 0x4,
        TargetInvalid = 0x8,
        /// <summary>
        /// All is 0xf, the union of the four state bits 0x1, 0x2, 0x4 and 0x8; Unknown sets none.
        /// </summary>
        All = 0xf
    }

    /// <summary>
    /// Same member names and order as the v6 NoteStateDto, so the underlying numbers 0 to 4 line
    /// up.
    /// </summary>
    public enum NoteStateDto
    {
        None,
        Accepted,
        Rejected,
        Cancelled,
        Completed
    }

    [System.Flags]
    public enum ViewItemType
    {
        None = 0x0,
        Part = 0x1,
        Node = 0x2,
        Bookmark = 0x4,
        /// <summary>
        /// Any is Part | Node | Bookmark, 0x1 | 0x2 | 0x4 = 0x7.
        /// </summary>
        Any = Part | Node | Bookmark
    }
}

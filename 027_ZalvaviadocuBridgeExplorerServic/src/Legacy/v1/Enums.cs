namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    [System.Flags]
    public enum CreateOptions
    {
        None = 0x0,
        SetCurrentVersion = 0x1,
        CreateAsTemplate = 0x2
    }

    public enum CreateMethod
    {
        CreateNewDocument,
        CreateNewVersion
    }

    /// <summary>
    /// Keys of the map Create and CreateFromTemplate return: the ids of the document, version and
    /// object that were made.
    /// </summary>
    public enum CreateResultEnum
    {
        CreatedDocumentId,
        CreatedVersionId,
        CreatedOid
    }

    public enum SubjectType
    {
        Public,
        User,
        Group,
        Role,
        Any
    }

    /// <summary>
    /// Incomplete means more items wait under the result id for ContinueSearch.
    /// </summary>
    public enum PartitionedResultState
    {
        Complete,
        Incomplete
    }

    public enum SearchObjectType
    {
        Document
    }

    public enum SearchPermissionType
    {
        Read,
        Display
    }

    public enum SearchAttributeConditionOperator
    {
        IsEqual,
        IsLess
    }

    public enum SearchConditionGroupOperator
    {
        And
    }
}

using System;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

    /// <summary>
    /// search criteria for find item
    /// </summary>
    public class FindItemCriteriaDTO
    {
        /// <summary>
        /// Nodes are searched by default unless other types are set.
        /// </summary>
        public FindItemCriteriaDTO()
        {
            Types = ViewItemType.Node;
        }

        /// <summary>
        /// the search method to use
        /// </summary>
        public FindMethod Method { get; set; }

        /// <summary>
        /// the id of the result to update, if id is null a new result will be craeted
        /// </summary>
        public string ResultId { get; set; }

        /// <summary>
        /// the type if items to find
        /// </summary>
        public ViewItemType Types { get; set; }


        /// <summary>
        /// a text to search for, depends on the FindMethod
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// determines weather a folder node will use the latest version or not, default is true( use latest version)
        /// for file nodes it is not possible to reference the latest version, in this case this option is ignored
        /// </summary>
        public bool? AllowVersionUpdate { get; set; }

        /// <summary>
        /// the start node for the search, if not specified the root will be the searc start
        /// </summary>
        public string StartId { get; set; }

        /// <summary>
        /// Stops the search at this node.
        /// </summary>
        public string EndId { get; set; }

        public bool LinkedNodes { get; set; }

        public int? Generation { get; set; }

        public bool? Split { get; set; }

        public int? Depth { get; set; }

        public bool? HasPdfContent { get; set; }

        public bool? HasContent { get; set; }

        public string[] ReferencedFile { get; set; }

        /// <summary>
        /// Page number counted over the whole document.
        /// </summary>
        public int? AbsolutePage { get; set; }

        public string CodeName { get; set; }

        public string CodeNamespace { get; set; }

        /// <summary>
        /// A node matches if it has any of the listed results.
        /// </summary>
        public NodeComparisonResults[] ComparisonResults { get; set; }

        /// <summary>
        /// ModifiedFrom and ModifiedTo bound the modification time; either may be left null.
        /// </summary>
        public DateTime? ModifiedFrom { get; set; }

        public DateTime? ModifiedTo { get; set; }

        public bool? HasInvalidAttributes { get; set; }

        public StringCompareMode CompareMode { get; set; }

        public bool FindInvisible { get; set; }

        public EctdOperation[] Operations { get; set; }

        public bool? IdenticalContent { get; set; }

        public bool? ReferenceMaster { get; set; }

        public bool? ReferenceSlave { get; set; }

        public bool? HasEmptyAttributes { get; set; }

        public bool? CopyOnPublish { get; set; }

        /// <summary>
        /// Null leaves bookmark handling out of the search, and the same holds for link handling.
        /// </summary>
        public BookmarkHandlingMode? BookmarkMode { get; set; }
        public HyperlinkHandlingMode? LinkMode { get; set; }

        public bool? ForceReplace { get; set; }

        public bool? MergeWithChilds { get; set; }

        public bool? BookmarksIncluded { get; set; }

        public bool? HasBookmarks { get; set; }

        public bool? DocumentsCombined { get; set; }

        /// <summary>
        /// The four bounds limit link source and target generations; any of them may be left null.
        /// </summary>
        public int? LinkSourceMinGeneration { get; set; }

        public int? LinkSourceMaxGeneration { get; set; }

        public int? LinkTargetMinGeneration { get; set; }

        public int? LinkTargetMaxGeneration { get; set; }

        public bool DeletedNodes { get; set; }

        public long? FileSize { get; set; }
        /// <summary>
        /// Sets how the file size is compared.
        /// </summary>
        public SearchAttributeConditionOperator FileSizeOperator { get; set; }

        public string FileFormatVersion { get; set; }
        /// <summary>
        /// Sets how the format version is compared.
        /// </summary>
        public SearchAttributeConditionOperator FileFormatVersionOperator { get; set; }

        public bool? IsFileProtected { get; set; }
        public bool? IsFileFastWebview { get; set; }
        public bool? WasLifeCycled { get; set; }

        /// <summary>
        /// Specifies additional conditions for the nodes content.
        /// </summary>
        public NodeContentOption[] ContentOptions { get; set; }

        /// <summary>
        /// Null leaves content assignment out of the search.
        /// </summary>
        public bool? ContentAssigned { get; set; }

        public string FullText { get; set; }

        /// <summary>
        /// will only find items with one of the ids in the specified list
        /// </summary>
        public string[] LimitToIds { get; set; }

        /// <summary>
        /// Names a stored filter to apply.
        /// </summary>
        public string FilterId { get; set; }

        public string Condition { get; set; }
    }
}

/*
 * Node search result types: the result adds a node count and typed rows to the column and grouping
 * data of the shared search result base.
 */
namespace Zalvavia.docuBridge.API.v6
{
    public class NodeSearchResultDto : SearchResultBaseDto
    {
        /// <summary>
        /// Set on its own; nothing here ties it to the length of Rows.
        /// </summary>
        public int NodeCount { get; set; }
        public NodeSearchResultRowDto[] Rows { get; set; }
    }

    public class NodeSearchResultRowDto : SearchResultRowBaseDto
    {
        public string Id { get; set; }
        public int Generation { get; set; }
        public string ReferencedFileExtension { get; set; }
        public string Operation { get; set; }
        public bool ObjectIsReused { get; set; }
        public bool HasNodes { get; set; }
        public bool HasContent { get; set; }
        public bool CanDownloadContent { get; set; }
        public bool CanSetReviewState { get; set; }
    }
}

using System.Collections.Generic;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    /// <summary>
    /// One page of a search; while State is Incomplete, ContinueSearch(ResultId) gives the next.
    /// </summary>
    public class SearchResultDTO
    {
        public List<DVOBaseDTO> Items { get; set; }
        public PartitionedResultState State { get; set; }
        public string ResultId { get; set; }
    }

    public class DictionaryResultDTO
    {
        public List<DictionaryItemDTO> Items { get; set; }
    }

    public class DictionaryItemDTO
    {
        public object Key { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// How many documents, versions and objects one call (e.g. a delete) touched.
    /// </summary>
    public class FunctionResultDTO
    {
        public int DocumentCount { get; set; }
        public int VersionCount { get; set; }
        public int ObjectCount { get; set; }
    }

    public class SuggestedVersionDTO
    {
        public string VersionNo { get; set; }
    }

    public class DVOCountDTO
    {
    }
}

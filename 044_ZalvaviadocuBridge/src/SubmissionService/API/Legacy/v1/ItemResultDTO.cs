using System.Collections.Generic;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// container for items results
    /// </summary>
    public class ItemResultDTO
    {
        /// <summary>
        /// the current list of items that match the search criteria
        /// </summary>
        public IEnumerable<ViewItemDTO> Items { get; set; }


        /// <summary>
        /// the id  of the current result
        /// </summary>
        public string ResultId { get; set; }
    }
}

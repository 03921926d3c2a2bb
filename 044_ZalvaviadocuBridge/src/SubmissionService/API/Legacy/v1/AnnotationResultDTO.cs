/*
 * Pairs the found annotations with the ResultId that identifies that result set.
 */
using System.Collections.Generic;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class AnnotationResultDTO
    {
        public IEnumerable<ViewAnnotationDTO> Items { get; set; }

        public string ResultId { get; set; }
    }
}

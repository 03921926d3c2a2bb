/*
 * Names a keyword by id and type, with a new display value and a Delete flag.
 */
using System;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class Ectd4KeywordUpdateDto
    {
        public string Id { get; set; }
        public string Type { get; set; }        
        public string DisplayValue { get; set; }
        public bool Delete { get; set; }
    }
}

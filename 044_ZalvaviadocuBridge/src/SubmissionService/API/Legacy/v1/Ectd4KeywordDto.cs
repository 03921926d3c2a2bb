/*
 * One keyword with id and generation, type, coded value and display text.
 */
using System;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    public class Ectd4KeywordDto
    {
        public string Id { get; set; }
        public int Generation { get; set; }
        public string Type { get; set; }
        public CodedValueDto Value { get; set; }
        public string DisplayValue { get; set; }
    }
}

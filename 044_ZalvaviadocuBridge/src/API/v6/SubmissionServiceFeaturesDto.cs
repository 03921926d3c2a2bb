/*
 * Boolean switches, one per optional submission service feature, such as node review, filters and
 * sequence groupings.
 */
namespace Zalvavia.docuBridge.API.v6
{
    public class SubmissionServiceFeaturesDto
    {
        public bool RegulatoryActivityView { get; set; }
        public bool ApplicationViews { get; set; }
        public bool NodeReview { get; set; }
        public bool NodeFilters { get; set; }
        public bool SequenceFilters { get; set; }
        public bool SequenceGroupings { get; set; }
    }
}

/*
 * Groups findings under a report structure node. The sum of the findings' counts, together with
 * Completed, turns the configured Severity into the shown ResultSeverity.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1
{
    public class FindingGroup
    {
        public string JobId { get; set; } 
        public long Id { get; set; } 
        public StructureType Type { get; set; } 
        public string ParentId { get; set; } 
        public int Index { get; set; } 
        public string FindingId { get; set; } 
        public string FindingName { get; set; } 
        /// <summary>
        /// Always computed as the sum of Count over Findings, for example counts 2 and 3 give 5.
        /// The empty setter drops assigned values.
        /// </summary>
        public int FindingCount { 
            get { return Findings.Sum(f => f.Count); }
            set { } 
        }

        public int Severity { get; set; } 

        public int ResultSeverity
        {
            get
            {
                // With count 5 this returns Severity. With count 0 it returns 0 if Completed and
                // -1 if not.
                return FindingCount > 0 ? Severity : (Completed ? 0 : -1);
            }
        }
        public bool Completed { get; set; }
        public List<Finding> Findings { get; set; } = new List<Finding>();

        public bool ShowInSummary { get; set; }

    }
}

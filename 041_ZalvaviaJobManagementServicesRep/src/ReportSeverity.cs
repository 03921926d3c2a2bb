/*
 * Plain data record for one severity level of a job: numeric level, display name, color and the
 * count found.
 */
namespace Zalvavia.JobManagementServices.Report.Contracts.v1
{
    public class ReportSeverity
    {
        public string JobId { get; set; } = default!;
        public int Level { get; set; }
        public string Name { get; set; } = default!;
        public string Color { get; set; } = default!;
        public int Count { get; set; }
    }
}

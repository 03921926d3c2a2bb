/*
 * Extends the report context with a list of finding groups.
 */
using System.Collections.Generic;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1
{
    public class ReportContextMetadata : ReportContext
    {
        public List<FindingGroup> FindingGroups = default!;
    }
}

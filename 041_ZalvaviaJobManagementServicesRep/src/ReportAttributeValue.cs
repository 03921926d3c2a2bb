/*
 * Holds one indexed key/value report attribute for a job. ToString prints it like 'panels'[2] =
 * 'A', and the quotes keep empty values visible.
 */
namespace Zalvavia.JobManagementServices.Report.Contracts.v1
{
    public class ReportAttributeValue
    {
        public string JobId { get; set; } 
        public string Key { get; set; } 
        public int Index { get; set; } 
        public string Value { get; set; }

        public override string ToString()
        {
            return $"'{Key}'[{Index}] = '{Value}'";
        }
    }
}

using ZALVAVIA.Automator.Globals;
using System.Collections.Generic;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// The single-rule report exists only in memory: it has no folder, no files, no groups and no
    /// database.
    /// </summary>
    public partial class WorkflowExtension_Reporting_SingleRule
    {
        public void FinalizeReport(string[] options)
        {
        }

        /// <summary>
        /// Whatever name is asked for, the one report there is: the rule's findings.
        /// </summary>
        public object GetReport(string subReportName)
        {
            return Results?.ActivityReport;
        }

        public string GetReportPath()
        {
            return string.Empty;
        }

        public string GetMainReportFilePath()
        {
            return string.Empty;
        }

        public string GetMainXmlReportFileName()
        {
            return string.Empty;
        }

        public List<Severity> GetGroupResults(string groupId)
        {
            return new List<Severity>();
        }

        /// <summary>
        /// No database: nothing is found.
        /// </summary>
        public string GetAppSequencesFromDatabase(string application)
        {
            return string.Empty;
        }

        public string GetReportFromDatabase(string jobId, string application, string sequence, string reportName)
        {
            return string.Empty;
        }
    }
}

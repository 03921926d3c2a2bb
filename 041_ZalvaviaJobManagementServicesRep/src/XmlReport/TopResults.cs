/*
 * Report-wide summary of results. Severity entries are written as repeated severity elements, with
 * attributes for the top-level color, the result text, the pass flag and the pass color.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    public class TopResults
    {
        [XmlElement("severity")]
        public List<XmlReportSeverity> Severities { get; set; } = new List<XmlReportSeverity>();

        [XmlAttribute("reportcolor_toplevel")]
        public string ReportColorTopLevel { get; set; }
        [XmlAttribute("report_result_text")]
        public string ReportResultText { get; set; }
        /// <summary>
        /// The flag is serialised as "true" or "false".
        /// </summary>
        [XmlAttribute("report_result_ok")]
        public bool ReportResultOk { get; set; }
        [XmlAttribute("report_result_ok_color")]
        public string ReportResultOkColor { get; set; }
    }
}

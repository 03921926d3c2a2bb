/*
 * One check as it appears in the XML report. It inherits the visible and completed attributes and
 * carries ok text, a result, findings, a description, an id and help texts as child elements.
 */
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    public class ReportCheck : ReportElement
    {
        [XmlAttribute("ok_text")]
        public string OkText { get; set; }

        /// <summary>
        /// Result and Findings start non-null, so callers can fill them without creating them
        /// first.
        /// </summary>
        [XmlElement("result")]
        public CheckResult Result { get; set; } = new CheckResult();
        [XmlElement("findings")]
        public ReportFindings Findings { get; set; } = new ReportFindings();
        [XmlElement("description")]
        public string Description { get; set; }
        [XmlElement("id")]
        public string Id { get; set; }

        #region Help
        /// <summary>
        /// The help fields are plain strings written as separate elements and are left out when
        /// null.
        /// </summary>
        [XmlElement("help")]
        public string Help { get; set; }
        [XmlElement("help_more")]
        public string HelpMore { get; set; }
        [XmlElement("help_references")]
        public string HelpReferences { get; set; }
        #endregion
    }
}

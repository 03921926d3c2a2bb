/*
 * Abstract base shared by checks and groups, supplying their visible and completed XML attributes.
 */
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    public abstract class ReportElement
    {
        [XmlAttribute("visible")]
        public bool Visible { get; set; }
        [XmlAttribute("completed")]
        public bool Completed { get; set; }
    }
}

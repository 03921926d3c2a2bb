/*
 * Severity entry used by both the top-level and group results, with every field stored as an XML
 * attribute.
 */
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    public class XmlReportSeverity
    {
        [XmlAttribute("level")]
        public int Level { get; set; }
        [XmlAttribute("i18n")]
        public string I18N { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("reportcolor")]
        public string Color { get; set; }
        /// <summary>
        /// GroupResults only considers entries whose count is above zero when choosing the group's
        /// color.
        /// </summary>
        [XmlAttribute("count")]
        public int Count { get; set; }
    }
}

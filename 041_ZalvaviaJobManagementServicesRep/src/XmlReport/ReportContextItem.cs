/*
 * One context entry, written as an item element with i18n and name attributes and the value as
 * element text.
 */
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    public class ReportContextItem
    {
        [XmlAttribute("i18n")]
        public string I18N { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}

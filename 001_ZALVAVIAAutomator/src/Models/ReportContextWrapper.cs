/*
 * Wraps report contexts as repeated reportContext elements under a root element.
 */
using System.Xml.Serialization;

namespace ZALVAVIA.Automator.Models
{
    [XmlRoot(ElementName = "root")]
    public class ReportContextWrapper
    {
        [XmlElement(ElementName = "reportContext")]
        public ReportContextDto[] ReportContexts { get; set; }
    }
}

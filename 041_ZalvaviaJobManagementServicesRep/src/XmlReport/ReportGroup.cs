using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    /// <summary>
    /// A group of checks and nested groups, with its own severity summary.
    /// </summary>
    public class ReportGroup : ReportElement
    {
        [XmlElement("results")]
        public GroupResults Results { get; set; } = new GroupResults();
        [XmlAttribute("show_in_summary")]
        public bool ShowInSummary { get; set; }

        /// <summary>
        /// Both name forms are kept: LocalName and Name are separate elements.
        /// </summary>
        [XmlElement("local_name")]
        public string LocalName { get; set; }
        [XmlElement("name")]
        public string Name { get; set; }
        [XmlElement("id")]
        public string Id { get; set; }

        /// <summary>
        ///     Elements is a list of the groups/checks directly contained in a group.<br></br>
        ///     If any one element is another group, then that group's elements are
        ///     contained within it, but not directly. That second group is
        ///     also considered an element of the parent be that another group or the
        ///     report itself.
        /// </summary>
        [XmlElement(Type = typeof(ReportCheck), ElementName = "check")]
        [XmlElement(Type = typeof(ReportGroup), ElementName = "group")]
        public List<ReportElement> Elements { get; set; } = new List<ReportElement>();
    }
}

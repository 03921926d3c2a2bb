using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    /// <summary>
    ///     A collection of ReportSubjects, chosen over a simple collection
    ///     so that we may specify its name in the serialised version
    /// </summary>
    public class ReportFindings
    {
        [XmlArray("columns")]
        [XmlArrayItem("column")]
        public List<string> Columns { get; set; } = new List<string>();

        /// <summary>
        /// Leaves out an empty columns element.
        /// </summary>
        public bool ShouldSerializeColumns() => Columns?.Count > 0;

        [XmlElement("count")]
        public int Count
        {
            // Always computed from the subjects, so the value read from XML goes to
            // DeserializedCount instead.
            get => Subjects.Sum(s => s.Count);
            // This is used only when deserialising as the setter is called before the subjects are added
            set => DeserializedCount = value;
        }

        [XmlIgnore]
        public int DeserializedCount { get; set; }

        /// <summary>
        /// Leaves out the count element when there are no counted subjects.
        /// </summary>
        public bool ShouldSerializeCount() => Count > 0;

        [XmlElement("subject")]
        public List<ReportSubject> Subjects { get; set; } = new List<ReportSubject>();
    }
}

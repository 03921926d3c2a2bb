using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Collections.Generic;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    /// <summary>
    ///     Classes that allow report content serialisation and deserialisation.<br></br>
    ///     A report includes context (e^Validator version, time, checked file),
    ///     results summary (counts of errors, warnings...),
    ///     a list of groups,
    ///     a list of panels and the xml stylesheet declaration that will be added to the final document.
    /// </summary>
    [XmlRoot("eValidatorReport")]
    public class Report
    {
        /// <summary>
        /// Built once and reused, because building an XmlSerializer for a type is costly.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Report));

        [XmlArray("context")]
        [XmlArrayItem("item")]
        public List<ReportContextItem> Context { get; set; }

        [XmlAnyElement]
        public XElement[] Panels { get; set; }

        [XmlElement("results")]
        public TopResults Results { get; set; }

        [XmlElement("group")]
        public List<ReportGroup> Groups { get; set; }

        public XDocument Serialize()
        {
            // The declaration set here is kept by XDocument; the serializer's writer does not add
            // its own.
            XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();
            // An empty prefix-to-namespace mapping stops the serializer from adding the xsi and
            // xsd namespace declarations to the root.
            xsn.Add(string.Empty, string.Empty);
            using (XmlWriter writer = doc.CreateWriter())
                Serializer.Serialize(writer, this, xsn);
            // Added after serialization so the processing instruction comes before the root
            // element; if no context item carries the stylesheet tag, the href is empty.
            doc.AddFirst(
                new XProcessingInstruction(
                    "xml-stylesheet",
                    $"type=\"text/xsl\" href=\"{Context.FirstOrDefault(c => c.I18N.Equals("__I18N_RPT_STYLESHEET_MAIN"))?.Value}\""
                )
            );
            return doc;
        }
    }
}

using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    /// <summary>
    ///     A class to serialise the new finding/subject format in RPTFORMAT_MINVERSION V5.0.<br></br>
    ///     They now have to be grouped in a subject (it was fundamentally a per-finding thing before),
    ///     with common details and (each finding containing) their own sub-details.
    /// </summary>
    public class ReportSubject
    {
        /// <summary>
        /// Text shared by all findings of the subject.
        /// </summary>
        [XmlElement("details")]
        public string Details { get; set; }
        public bool ShouldSerializeDetails() => !IsDummy;

        [XmlIgnore]
        public List<string> Findings
        {
            // Reads only the text value of each finding; attributes and column structure are lost
            // on the way back.
            get => SerializableFindings.Select(f => f.Value).ToList();

            set
            {
                // Appends to the existing findings, so assigning twice keeps both sets.
                foreach (string finding in value)
                {
                    XElement f = new XElement("finding");
                    if (finding.StartsWith("<fx>")) // "fx" stands for finding extension
                    {
                        // Deserialising the findings that define common properties like the
                        // line number or subdetails, since there can be no dynamic-names attributes
                        string attributesString = finding.Substring(4, finding.IndexOf("</fx>", System.StringComparison.Ordinal) - 4);
                        foreach (string attribute in attributesString.Split(',')) // Using ',' to separate the facets
                        {
                            // A value that holds '=' keeps only its part before the second '='.
                            string[] attributeNameValue = attribute.Split('='); // <name>=<value>
                            if (attributeNameValue.Length < 2) continue; // This way the checks are robust against stray ','s or lack of '='
                            f.SetAttributeValue(attributeNameValue[0], attributeNameValue[1]);
                        }
                        f.Value = finding.Substring(finding.IndexOf("</fx>", System.StringComparison.Ordinal) + 5);
                    }
                    else if (finding.StartsWith("<column>")) // Checks use a column tag for additional information
                    {
                        // The text must be well-formed XML once wrapped, or parsing throws.
                        f = XElement.Parse("<finding>" + finding + "</finding>");
                    }
                    else
                    {
                        f.Value = finding;
                    }
                    SerializableFindings.Add(f);
                }
            }
        }
        [XmlAnyElement]
        public List<XElement> SerializableFindings { get; set; } = new List<XElement>(); // List of all findings with the properties added
        public bool ShouldSerializeSerializableFindings() => !IsDummy;

        /// <summary>
        /// Columns are counted on the first finding only; 0 when there are no findings.
        /// </summary>
        [XmlIgnore]
        public int ColumnCount => SerializableFindings.FirstOrDefault()?.XPathSelectElements("column").Count() ?? 0;

        [XmlElement("infoonly")]
        public string InfoOnlyString
        {
            // An empty element marks a counted subject and a null leaves the element out, so an
            // element is written only when Count is nonzero.
            get => Count == default ? string.Empty : null;
            // The element being present means info only (Count 0); any other text is taken as
            // counted.
            set => Count = value == string.Empty ? 0 : 1;
        }
        public bool ShouldSerializeInfoOnlyString() => !IsDummy;

        [XmlIgnore]
        public int Count { get; set; } = 1;

        /// <summary>
        /// A subject with no details and only empty findings writes nothing but its bare element.
        /// </summary>
        private bool IsDummy => string.IsNullOrEmpty(Details) && Findings.All(string.IsNullOrEmpty);
    }
}

/*
 * Describes one loaded source XML file (its path, oid, short name and entries), serialized as
 * child elements in the fixed Order 1 to 4.
 */
using System.Xml.Serialization;

namespace ZALVAVIA.eValidator
{
    public class CvFile
    {
        [XmlElement(ElementName = "file", Order = 1)] 
        public string File { get; set; }

        [XmlElement(ElementName = "oid", Order = 2)] 
        public string Oid { get; set; }

        [XmlElement(ElementName = "shortname", Order = 3)]
        public string ShortName { get; set; }

        /// <summary>
        /// Each entry is written as a repeated item element with no wrapping array element.
        /// </summary>
        [XmlElement(ElementName = "item", Order = 4)]
        public CvEntry[] CvEntries;
    }
}

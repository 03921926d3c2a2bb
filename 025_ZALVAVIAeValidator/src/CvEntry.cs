/*
 * Holds one code with its description, serialized as the code and desc child elements.
 */
using System.Xml.Serialization;

namespace ZALVAVIA.eValidator
{
    public class CvEntry
    {
        [XmlElement(ElementName = "code")]
        public string Code { get; set; }

        [XmlElement(ElementName = "desc")]
        public string Description { get; set; }
    }
}

/*
 * Maps job-template XML for XmlSerializer. Each JobTemplateDto is one jobTemplate element with
 * lower-case child elements. JobTemplateList is the jobTemplates root, whose templates appear as
 * repeated jobTemplate children with no extra wrapper element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace ZALVAVIA.Automator.Models
{
    public class JobTemplateDto
    {
        [XmlElement(ElementName = "id")]
        public string Id { get; set; }

        [XmlElement(ElementName = "name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "technicalName")]
        public string TechnicalName { get; set; }

        [XmlElement(ElementName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Serialized as a categories element holding one category element per string.
        /// </summary>
        [XmlArray("categories")]
        [XmlArrayItem("category")]
        public string[] Categories { get; set; }

        [XmlElement(ElementName = "previewImage")]
        public string PreviewImage { get; set; }

        [XmlElement(ElementName = "configurable")]
        public bool Configurable { get; set; }

        [XmlElement(ElementName = "isUserSelectable")]
        public bool IsUserSelectable { get; set; }
    }

    [XmlRoot("jobTemplates")]
    public class JobTemplateList
    {
        [XmlElement("jobTemplate")]
        public JobTemplateDto[] JobTemplates;

        public JobTemplateList()
        {
        }

        /// <summary>
        /// Copies the sequence into an array at construction; XmlSerializer needs the parameterless
        /// constructor above.
        /// </summary>
        public JobTemplateList(IEnumerable<JobTemplateDto> jobTemplates)
        {
            JobTemplates = jobTemplates.ToArray();
        }
    }
}

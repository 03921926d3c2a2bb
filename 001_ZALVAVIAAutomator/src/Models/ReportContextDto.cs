/*
 * Describes one report's context for XML serialization: job and translation identifiers, paths,
 * timing, profile, an optional user, severity counts and free-form attributes. Created and
 * Attributes are marked XmlIgnore and are carried instead by a string proxy and a list proxy,
 * which convert in both directions. AttributeElement and ReportSeverityDto are the element shapes
 * used by those lists and are written mostly as XML attributes.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ZALVAVIA.Automator.Models
{
    public class ReportContextDto
    {
        [XmlElement(ElementName = "jobId")]
        public string JobId { get; set; }

        [XmlElement(ElementName = "translationContext")]
        public string TranslationContext { get; set; }

        [XmlElement(ElementName = "translationRevision")]
        public int TranslationRevision { get; set; }

        [XmlElement(ElementName = "application")]
        public string Application { get; set; }

        [XmlElement(ElementName = "sequence")]
        public string Sequence { get; set; }

        [XmlElement(ElementName = "jobDescription")]
        public string JobDescription { get; set; }

        [XmlElement(ElementName = "reportDescription")]
        public string ReportDescription { get; set; }

        [XmlElement(ElementName = "basePath")]
        public string BasePath { get; set; }

        [XmlElement(ElementName = "reportPath")]
        public string ReportPath { get; set; }

        [XmlIgnore]
        public DateTimeOffset? Created { get; set; }
        /// <summary>
        /// Writes Created in the round-trip "o" format, which keeps the offset. A null Created
        /// yields null, so no created element is written and the setter is not reached when reading
        /// it back.
        /// </summary>
        [XmlElement(ElementName = "created")]
        public string SerializableCreated
        {
            get => Created?.ToString("o");
            set => Created = DateTimeOffset.Parse(value);
        }

        [XmlElement(ElementName = "runtime")]
        public int Runtime { get; set; }

        [XmlElement(ElementName = "profile")]
        public string Profile { get; set; }

        [XmlElement(ElementName = "userId")]
        public int? UserId { get; set; }

        /// <summary>
        /// XmlSerializer calls ShouldSerializeUserId, so a null UserId omits the userId element
        /// entirely instead of writing an empty one.
        /// </summary>
        public bool ShouldSerializeUserId()
        {
            return UserId != null;
        }

        [XmlElement(ElementName = "resultOkColor")]
        public string ResultOkColor { get; set; }

        [XmlArray("severities")]
        [XmlArrayItem("severity")]
        public List<ReportSeverityDto> Severities { get; set; }

        [XmlIgnore]
        public Dictionary<string, string[]> Attributes { get; set; }

        /// <summary>
        /// Turns each dictionary entry into an attribute element with a key attribute and repeated
        /// value children; for example, key "x" with two values becomes one attribute element
        /// holding two value elements. The setter rebuilds the dictionary and throws on duplicate
        /// keys.
        /// </summary>
        [XmlArray(ElementName = "attributes")]
        [XmlArrayItem(ElementName = "attribute")]
        public List<AttributeElement> SerializableAttributes
        {
            get => Attributes.Select(x => new AttributeElement
            {
                Key = x.Key,
                Values = x.Value
            }).ToList();
            set => Attributes = value.ToDictionary(x => x.Key, x => x.Values);
        }
    }

    public class AttributeElement
    {
        [XmlAttribute(AttributeName = "key")]
        public string Key { get; set; }

        [XmlElement(ElementName = "value")]
        public string[] Values { get; set; }
    }

    public class ReportSeverityDto
    {
        [XmlAttribute(AttributeName = "level")]
        public int Level { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "color")]
        public string Color { get; set; }

        [XmlAttribute(AttributeName = "count")]
        public int Count { get; set; }
    }
}

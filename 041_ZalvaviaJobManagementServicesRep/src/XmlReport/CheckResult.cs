/*
 * XML-serialisable result of one check, holding its level, name, i18n tag and color, with the
 * level written as a text attribute.
 */
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    public class CheckResult
    {
        [XmlIgnore]
        public int Level { get; set; }

        /// <summary>
        /// Level 0 is written as an empty level attribute and an empty attribute reads back as 0,
        /// while 3 round-trips as "3"; other non-numeric text makes int.Parse throw.
        /// </summary>
        [XmlAttribute("level")]
        public string StringLevel
        {
            get => Level == default ? string.Empty : Level.ToString();
            set => Level = value == string.Empty ? 0 : int.Parse(value);
        }

        [XmlAttribute("name")]
        public string Name { get; set; } = string.Empty;
        [XmlAttribute("i18n")]
        public string I18N { get; set; } = string.Empty;
        [XmlAttribute("reportcolor")]
        public string Color { get; set; } = "#00AA00";
    }
}

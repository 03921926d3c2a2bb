/*
 * Holds a group's per-severity counts and derives the group's report color from them. The color
 * comes from the highest severity level whose count is above zero, falling back to DefaultColor.
 * The indexer reads or updates the count for a given level. CreateCheckResult turns a severity
 * entry into a check result, and DeepClone makes an independent copy.
 */
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.v1.XmlReport
{
    public class GroupResults
    {
        [XmlIgnore]
        public string? DefaultColor { get; set; }

        [XmlElement("severity")]
        public List<XmlReportSeverity> Severities { get; set; } = new List<XmlReportSeverity>();

        /// <summary>
        /// The color is computed on every read, and the setter discards any value read from XML.
        /// </summary>
        [XmlAttribute("reportcolor")]
        public string? ReportColor
        {
            get => MaxSeverity()?.Color ?? DefaultColor;
            set { }
        }

        /// <summary>
        /// With levels 1 (count 2) and 3 (count 0), this returns level 1; it returns null when
        /// every count is zero.
        /// </summary>
        public XmlReportSeverity MaxSeverity() => Severities.Where(s => s.Count > 0).OrderBy(s => s.Level).LastOrDefault();

        /// <summary>
        /// This throws InvalidOperationException when no entry has the requested level.
        /// </summary>
        public int this[int severity]
        {
            get => Severities.First(s => s.Level == severity).Count;
            set => Severities.First(s => s.Level == severity).Count = value;
        }

        public CheckResult CreateCheckResult(int level)
        {
            // First throws rather than returning null when the level is missing, so the later null
            // check is never reached.
            XmlReportSeverity? f = Severities.First(s => s.Level == level);
            return new CheckResult { Name = f.Name, I18N = f.I18N, Color = f.Color, Level = f.Level };
        }

        /// <summary>
        /// Each severity is copied into a new object, so changing counts on the clone leaves the
        /// original's counts unchanged.
        /// </summary>
        public GroupResults DeepClone()
        {
            return new GroupResults
            {
                DefaultColor = DefaultColor,
                Severities = Severities.ConvertAll(s => new XmlReportSeverity
                {
                    Level = s.Level,
                    I18N = s.I18N,
                    Name = s.Name,
                    Color = s.Color,
                    Count = s.Count
                })
            };
        }
    }
}

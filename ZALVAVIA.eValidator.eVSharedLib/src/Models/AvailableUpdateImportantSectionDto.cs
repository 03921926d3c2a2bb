namespace ZALVAVIA.eValidator.eVSharedLib.Models
{
    public enum AvailableUpdateImportantSectionType
    {
        General,
        AgencyCompatibility,
        SystemRequirements
    }

    /// <summary>
    /// A release-note section the user has to read before an update is installed.
    /// </summary>
    public class AvailableUpdateImportantSectionDto
    {
        public AvailableUpdateImportantSectionType Type { get; set; }

        public string Text { get; set; }
    }
}

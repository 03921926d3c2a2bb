using System.Collections.Generic;

namespace ZALVAVIA.eValidator.eVSharedLib.Models
{
    /// <summary>
    /// The update server's answer: the newest software and configuration package updates (null
    /// when there is none) and whether both carry the same content.
    /// </summary>
    public class AvailableUpdatesDto
    {
        public AvailableUpdateDto SoftwareUpdate { get; set; }

        public AvailableUpdateDto ConfigurationUpdate { get; set; }

        public bool UpdatesAreExchangeable { get; set; }
    }

    /// <summary>
    /// One available update: its version, where to download it, its release notes and the
    /// release-note sections the user must confirm before installing.
    /// </summary>
    public class AvailableUpdateDto
    {
        public string Version { get; set; }

        public string DownloadUrl { get; set; }

        public string ReleaseNotesUrl { get; set; }

        public IReadOnlyCollection<AvailableUpdateImportantSectionDto> ImportantSections { get; set; }
    }
}

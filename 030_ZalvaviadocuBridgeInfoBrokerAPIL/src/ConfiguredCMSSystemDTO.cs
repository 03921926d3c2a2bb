/*
 * Describes one configured content management system: descriptor, ID, type, allowed login options
 * and free-form string options. The constants are the option keys, all in uppercase, and
 * RenditionSelectionEnabled reads one of them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class ConfiguredCMSSystemDTO
    {
        public const string Server = "SERVER";

        public const string User = "USER";

        public const string Password = "PASSWORD";

        public const string RenditionSelection = "RENDITIONSELECTION";

        public const string SingleSignOn = "SINGLESIGNON";

        public const string ArchiveRelation = "ARCHIVERELATION";

        public const string SubmissionIdAttribute = "SUBMISSIONIDATTRIBUTE";

        public const string SubmissionUploadMode = "SUBMISSIONUPLOADMODE";

        public const string LinkToCreatedArchiveURL = "LINKTOCREATEDARCHIVEURL";

        public const string LinkToCreatedArchiveAttribute = "LINKTOCREATEDARCHIVEATTRIBUTE";

        public const string ArchiveAsSysadminAttribute = "ARCHIVEASSYSADMINATTRIBUTE";

        public const string TemporaryZipFileDirectory = "TEMPORARYZIPFILEDIRECTORY";

        /// <summary>
        /// Options and LoginOptions start empty and SystemType starts as Unknown, while Descriptor
        /// and ID stay null.
        /// </summary>
        public ConfiguredCMSSystemDTO()
        {
            SystemType = SystemTypeEnumDTO.Unknown;
            Options = new Dictionary<string, string>();
            LoginOptions = new List<CMSLoginOptionEnumDTO>();
        }

        [DataMember]
        public string Descriptor { get; set; }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public List<CMSLoginOptionEnumDTO> LoginOptions { get; set; }

        [DataMember]
        public Dictionary<string, string> Options { get; set; }

        [DataMember]
        public SystemTypeEnumDTO SystemType { get; set; }

        /// <summary>
        /// True only when the RENDITIONSELECTION key is present and its value parses as true.
        /// bool.TryParse ignores case, so "True" and "true" both enable it, while "1", "yes" or a
        /// missing key give false. The default dictionary comparer is case-sensitive, so the key
        /// must be stored in uppercase.
        /// </summary>
        public bool RenditionSelectionEnabled => Options.ContainsKey(RenditionSelection.ToUpper()) &&
                                                 (bool.TryParse(Options[RenditionSelection.ToUpper()],
                                                     out var renditionSelectionEnabled) &&
                                                  renditionSelectionEnabled);
    }
}

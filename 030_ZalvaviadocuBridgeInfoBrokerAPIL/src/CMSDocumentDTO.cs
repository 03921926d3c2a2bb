/*
 * Describes one document of a content management system as it passes between client and broker:
 * mapped and context attributes, system-specific IDs, content file and type, folder and child
 * flags, key attributes per object level, and version update details. The constructor gives every
 * collection and string a non-null starting value, so callers can fill in entries without null
 * checks.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class CMSDocumentDTO
    {
        public CMSDocumentDTO()
        {
            UpdateVersionInfo = new CMSUpdateVersionInfoDTO();
            SystemType = SystemTypeEnumDTO.Unknown;
            // UserId starts at -2 rather than 0, so code that tests whether a user was assigned
            // must compare against this starting value.
            UserId = -2;
            ReferencedFile = string.Empty;
            KeyAttributes = new Dictionary<ObjectLevelsEnumDTO, List<string>>();
            // SetCurrentVersion starts true, while HasChildren and IsFolder keep their default of
            // false.
            SetCurrentVersion = true;
            Descriptor = string.Empty;
            ContentType = string.Empty;
            ContentFile = string.Empty;
            CMSSpecificID = string.Empty;
            CMSDocTypeID = string.Empty;
            CMSConfigID = string.Empty;
            Attributes = new Dictionary<string, CMSMappedAttributeDTO>();
            ContextAttributes = new Dictionary<string, CMSMappedAttributeDTO>();
        }

        [DataMember]
        public Dictionary<string, CMSMappedAttributeDTO> Attributes { get; set; }

        [DataMember]
        public Dictionary<string, CMSMappedAttributeDTO> ContextAttributes { get; set; }

        [DataMember]
        public string CMSConfigID { get; set; }

        [DataMember]
        public string CMSDocTypeID { get; set; }

        [DataMember]
        public string CMSSpecificID { get; set; }

        [DataMember]
        public string ContentFile { get; set; }

        [DataMember]
        public string ContentType { get; set; }

        [DataMember]
        public string Descriptor { get; set; }

        [DataMember]
        public bool HasChildren { get; set; }

        [DataMember]
        public bool IsFolder { get; set; }

        [DataMember]
        public bool SetCurrentVersion { get; set; }

        /// <summary>
        /// Each object level maps to a list of key attribute strings; the dictionary starts empty,
        /// so callers must create the list for a level before adding to it.
        /// </summary>
        [DataMember]
        public Dictionary<ObjectLevelsEnumDTO, List<string>> KeyAttributes { get; set; }

        [DataMember]
        public string ReferencedFile { get; set; }

        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public SystemTypeEnumDTO SystemType { get; set; }

        /// <summary>
        /// Starts as a fresh CMSUpdateVersionInfoDTO whose own dictionaries and strings are already
        /// initialized.
        /// </summary>
        [DataMember]
        public CMSUpdateVersionInfoDTO UpdateVersionInfo { get; set; }
    }
}

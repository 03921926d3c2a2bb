/*
 * Carries the current and the new state of a document when a version is updated: attributes,
 * referenced files and version attributes side by side, plus the owner, the descriptor, objects
 * that already exist per object level and a hint about an existing file.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class CMSUpdateVersionInfoDTO
    {
        [DataMember]
        public string docuBridgeObjectIDCurrent { get; set; } = string.Empty;

        /// <summary>
        /// Dictionaries and most strings start empty, but VersionCurrent, VersionNew and
        /// ExistingFileHint stay null until set.
        /// </summary>
        public CMSUpdateVersionInfoDTO()
        {
            AttributesNew = new Dictionary<string, CMSMappedAttributeDTO>();
            AttributesCurrent = new Dictionary<string, CMSMappedAttributeDTO>();
            ExistingObjects = new Dictionary<ObjectLevelsEnumDTO, string>();
            ReferencedFileNew = string.Empty;
            ReferencedFileCurrent = string.Empty;
            Owner = string.Empty;
            Descriptor = string.Empty;
        }

        [DataMember]
        public Dictionary<string, CMSMappedAttributeDTO> AttributesCurrent { get; set; }

        [DataMember]
        public Dictionary<string, CMSMappedAttributeDTO> AttributesNew { get; set; }

        [DataMember]
        public string Descriptor { get; set; }

        [DataMember]
        public string Owner { get; set; }

        [DataMember]
        public string ReferencedFileCurrent { get; set; }

        [DataMember]
        public string ReferencedFileNew { get; set; }

        [DataMember]
        public CMSMappedAttributeDTO VersionCurrent { get; set; }

        [DataMember]
        public CMSMappedAttributeDTO VersionNew { get; set; }

        /// <summary>
        /// Maps each object level to a single ID string, unlike CMSDocumentDTO.KeyAttributes, which
        /// holds a list per level.
        /// </summary>
        [DataMember]
        public Dictionary<ObjectLevelsEnumDTO, string> ExistingObjects { get; set; }

        [DataMember]
        public string ExistingFileHint { get; set; }
    }
}

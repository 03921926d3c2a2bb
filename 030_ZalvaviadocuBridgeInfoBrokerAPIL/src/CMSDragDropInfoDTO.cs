/*
 * Carries what a drag-and-drop from a content management system needs: system type and ID,
 * rendition settings, upload and delete flags, typed parameters and mapped attributes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class CMSDragDropInfoDTO
    {
        /// <summary>
        /// Copies type, ID and RenditionSelectionEnabled from the configured system once, so later
        /// changes to that system's options do not reach this object. The argument must not be
        /// null, because its members are read directly.
        /// </summary>
        public CMSDragDropInfoDTO(ConfiguredCMSSystemDTO configuredCmsSystem)
        {
            SystemType = configuredCmsSystem.SystemType;
            ID = configuredCmsSystem.ID;
            RenditionSelectionEnabled = configuredCmsSystem.RenditionSelectionEnabled;
            Parameters = new Dictionary<CMSDragDropParameterTypesEnumDTO, object>();
            Attributes = new List<CMSMappedAttributeDTO>();
        }

        /// <summary>
        /// Chains to the main constructor with an Unknown system and an empty ID; that system has
        /// no options, so RenditionSelectionEnabled ends up false.
        /// </summary>
        public CMSDragDropInfoDTO() : this(new ConfiguredCMSSystemDTO()
        {
            SystemType = SystemTypeEnumDTO.Unknown, ID = string.Empty
        }
        )
        {
        }

        [DataMember]
        public List<CMSMappedAttributeDTO> Attributes { get; set; }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public Dictionary<CMSDragDropParameterTypesEnumDTO, object> Parameters { get; set; }

        [DataMember]
        public SystemTypeEnumDTO SystemType { get; set; }

        [DataMember]
        public bool ClientUploadRequired { get; set; }

        [DataMember]
        public bool RenditionSelectionEnabled { get; set; }

        [DataMember]
        public bool DeleteAfterUpload { get; set; }

        [DataMember]
        public string RenditionSelected { get; set; }
    }
}

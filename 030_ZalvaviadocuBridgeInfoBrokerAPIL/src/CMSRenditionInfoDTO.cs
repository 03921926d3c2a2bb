/*
 * Describes one rendition offered by a content management system, with the same fields and
 * defaults as APIRenditionInfoDTO.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class CMSRenditionInfoDTO
    {
        [DataMember]
        public RenditionSelectionDTO RenditionSelection { get; set; } = RenditionSelectionDTO.Selected;

        /// <summary>
        /// Omitted arguments give an empty page modifier, a non-original rendition and the Selected
        /// state, and UseAsDefault is set to false.
        /// </summary>
        public CMSRenditionInfoDTO(string id, string description, string extension, string pagemodifier = "", bool original = false, RenditionSelectionDTO renditionSelection = RenditionSelectionDTO.Selected)
        {
            ID = id;
            Original = original;
            Description = description;
            Extension = extension;
            PageModifier = pagemodifier;
            RenditionSelection = renditionSelection;
            UseAsDefault = false;
        }

        [DataMember]
        public bool Original { get; set; }

        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Extension { get; set; }

        [DataMember]
        public string PageModifier { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so it is not part of the serialized contract and is lost on
        /// the wire.
        /// </summary>
        public bool UseAsDefault { get; set; }
    }
}

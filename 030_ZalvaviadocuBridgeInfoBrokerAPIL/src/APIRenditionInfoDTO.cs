/*
 * Describes one rendition a document can be delivered in: its ID, description, file extension,
 * page modifier, whether it is the original, and its selection state.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class APIRenditionInfoDTO
    {
        [DataMember]
        public RenditionSelectionDTO RenditionSelection { get; set; } = RenditionSelectionDTO.Selected;

        /// <summary>
        /// Omitted arguments give an empty page modifier, a non-original rendition and the Selected
        /// state; the property initializer is then overwritten by the constructor argument.
        /// </summary>
        public APIRenditionInfoDTO(string id, string description, string extension, string pagemodifier = "", bool original = false, RenditionSelectionDTO renditionSelection = RenditionSelectionDTO.Selected)
        {
            ID = id;
            Original = original;
            Description = description;
            Extension = extension;
            PageModifier = pagemodifier;
            RenditionSelection = renditionSelection;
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
        /// UseAsDefault has no DataMember attribute, so it is left out of the data contract and
        /// does not cross the wire.
        /// </summary>
        public bool UseAsDefault { get; set; }
    }
}

/*
 * Carries the result of checking whether dropped or pasted data can be handled: the source system,
 * whether renditions, rendition selection and paste are supported, how many documents the data
 * holds and whether it contains containers.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class APIDropPasteValidationInfoDTO
    {
        [DataMember]
        public string SystemDescriptor { get; set; }

        [DataMember]
        public bool RenditionsSupported { get; set; }

        [DataMember]
        public bool RenditionSelectionAllowed { get; set; }

        [DataMember]
        public bool PasteSupported { get; set; }

        [DataMember]
        public int NumberDocumentsInData { get; set; }

        [DataMember]
        public bool HasContainers { get; set; }

        [DataMember]
        public SystemTypeEnumDTO SystemType { get; set; }

        public APIDropPasteValidationInfoDTO()
        {
        }
    }
}

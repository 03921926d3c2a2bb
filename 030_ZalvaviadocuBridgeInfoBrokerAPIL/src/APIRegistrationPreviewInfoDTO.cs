/*
 * Announces how many documents a registration is expected to produce and which renditions are
 * available for them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class APIRegistrationPreviewInfoDTO
    {
        /// <summary>
        /// The constructor stores the caller's list reference itself, so later changes to that list
        /// show up in AvailableRenditions.
        /// </summary>
        public APIRegistrationPreviewInfoDTO(int numberExpectedDocuments,
            List<APIRenditionInfoDTO> availableRenditions)
        {
            NumberDocumentsToBeRegistered = numberExpectedDocuments;
            AvailableRenditions = availableRenditions;
        }

        [DataMember]
        public int NumberDocumentsToBeRegistered { get; set; }

        [DataMember]
        public List<APIRenditionInfoDTO> AvailableRenditions { get; set; }
    }
}

/*
 * Describes where an archive goes in a configured content management system: a CD pool, the
 * system's ID and descriptor, and a location, plus a Veeva submission ID attribute and a zip flag.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class ConfiguredCMSArchiveLocationDTO
    {
        public ConfiguredCMSArchiveLocationDTO()
        {
        }

        /// <summary>
        /// The descriptor argument is stored in CMSDescriptor; VeevaSubmissionIdAttribute and
        /// UseZip can only be set through their properties.
        /// </summary>
        public ConfiguredCMSArchiveLocationDTO(string cdPool, string cmsId, string descriptor, string location)
        {
            CDPool = cdPool;
            CMSId = cmsId;
            CMSDescriptor = descriptor;
            Location = location;
        }

        [DataMember]
        public string CDPool { get; set; }

        [DataMember]
        public string CMSId { get; set; }

        [DataMember]
        public string CMSDescriptor { get; set; }

        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public string VeevaSubmissionIdAttribute { get; set; }

        [DataMember]
        public bool UseZip { get; set; }
    }
}

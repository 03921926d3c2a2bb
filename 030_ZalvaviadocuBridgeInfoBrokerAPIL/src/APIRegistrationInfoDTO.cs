/*
 * Describes a document registration: the system and document descriptors given to the constructor,
 * object IDs keyed by object level, named context attributes, and an optional version and file
 * extension.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class APIRegistrationInfoDTO
    {
        /// <summary>
        /// Both dictionaries start empty rather than null, so callers can add entries right after
        /// construction.
        /// </summary>
        [DataMember]
        public Dictionary<ObjectLevelsEnumDTO, string> ObjectIDs { get; set; } =
            new Dictionary<ObjectLevelsEnumDTO, string>();

        [DataMember]
        public Dictionary<string, APIRegistrationInfoContextAttributeDTO> ContextAttributes { get; set; } =
            new Dictionary<string, APIRegistrationInfoContextAttributeDTO>();

        public APIRegistrationInfoDTO(string systemDescriptor, string documentDescriptor)
        {
            SystemDescriptor = systemDescriptor;
            DocumentDescriptor = documentDescriptor;
        }

        [DataMember]
        public string SystemDescriptor { get; set; }

        [DataMember]
        public string DocumentDescriptor { get; set; }

        /// <summary>
        /// The constructor does not set Version or FileExtension, so they stay null until assigned.
        /// </summary>
        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string FileExtension { get; set; }
    }
}

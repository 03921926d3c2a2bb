/*
 * Collects archiving information for one content management system, identified by its ID and
 * descriptor. Each element of ArchiveInfos is a dictionary of details keyed by
 * CMSArchiveInfoEnumDTO, and the list starts empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract]
    public class VeevaArchivingJobInfoDTO
    {
        [DataMember]
        public List<Dictionary<CMSArchiveInfoEnumDTO, object>> ArchiveInfos { get; set; } =
            new List<Dictionary<CMSArchiveInfoEnumDTO, object>>();

        public VeevaArchivingJobInfoDTO()
        {
        }

        /// <summary>
        /// The cmsDescription argument is stored in CMSDescriptor.
        /// </summary>
        public VeevaArchivingJobInfoDTO(string cmsId, string cmsDescription)
        {
            CMSId = cmsId;
            CMSDescriptor = cmsDescription;
        }

        [DataMember]
        public string CMSId { get; set; }

        [DataMember]
        public string CMSDescriptor { get; set; }
    }
}

/*
 * Keys for the dictionaries in VeevaArchivingJobInfoDTO.ArchiveInfos, naming Veeva application and
 * submission details and docuBridge folder, submission, publishing and job details of an archiving
 * run.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract(Name = "CMSArchiveInfo")]
    public enum CMSArchiveInfoEnumDTO
    {
        /// <summary>
        /// No member sets an explicit Value, so each one is serialized under its own name; renaming
        /// a member changes the wire format.
        /// </summary>
        [EnumMember]
        VeevaApplicationId,

        [EnumMember]
        VeevaApplicationDescriptor,

        [EnumMember]
        VeevaApplicationFolder,

        [EnumMember]
        VeevaSubmissionId,

        [EnumMember]
        VeevaSubmissionDescriptor,

        [EnumMember]
        VeevaSubmissionSequenceNumber,

        [EnumMember]
        VeevaSubmissionExisting,

        [EnumMember]
        DocuBridgeFolderIdToUpload,

        [EnumMember]
        DocuBridgeSubmissionDescriptor,

        [EnumMember]
        DocuBridgeIsMasterFolder,

        [EnumMember]
        DocuBridgePublishingLocation,

        [EnumMember]
        DocuBridgeUploadMethod,

        [EnumMember]
        DocuBridgeCreatedJobId
    }
}

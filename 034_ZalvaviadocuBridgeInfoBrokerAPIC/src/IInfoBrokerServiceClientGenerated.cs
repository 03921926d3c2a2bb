namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3
{
    using System = global::System;
    using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "14.0.3.0 (NJsonSchema v11.0.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IInfoBrokerServiceClientGenerated
    {
        bool CMS_Login(CMSLoginInfoDTO credentials);

        System.Threading.Tasks.Task<bool> CMS_LoginAsync(CMSLoginInfoDTO credentials, System.Threading.CancellationToken cancellationToken = default);

        bool CMS_Logout();

        System.Threading.Tasks.Task<bool> CMS_LogoutAsync(System.Threading.CancellationToken cancellationToken = default);

        bool CMS_UpdateCMSAssets(string cmsId = default);

        System.Threading.Tasks.Task<bool> CMS_UpdateCMSAssetsAsync(string cmsId = default, System.Threading.CancellationToken cancellationToken = default);

        string CMS_GetLocationURI(string cmsId, string path, bool? parent = default);

        System.Threading.Tasks.Task<string> CMS_GetLocationURIAsync(string cmsId, string path, bool? parent = default, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.IDictionary<string, object> CMS_ExportFileToArchive(string cmsId, string sourceFile, string targetLocation, System.Collections.Generic.IDictionary<string, object> attributes);

        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, object>> CMS_ExportFileToArchiveAsync(string cmsId, string sourceFile, string targetLocation, System.Collections.Generic.IDictionary<string, object> attributes, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.IDictionary<CMSArchiveInfoEnumDTO,object> CMS_GetArchiveInfo(string cmsId, string archiveId);

        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<CMSArchiveInfoEnumDTO,object>> CMS_GetArchiveInfoAsync(string cmsId, string archiveId, System.Threading.CancellationToken cancellationToken = default);

        VeevaArchivingJobInfoDTO CMS_VeevaArchivingPreview(string folderId, string cmsId = default, bool? useZip = default);

        System.Threading.Tasks.Task<VeevaArchivingJobInfoDTO> CMS_VeevaArchivingPreviewAsync(string folderId, string cmsId = default, bool? useZip = default, System.Threading.CancellationToken cancellationToken = default);

        VeevaArchivingJobInfoDTO CMS_CreateVeevaArchivingJobs(string folderId, string cmsId = default, bool? useZip = default);

        System.Threading.Tasks.Task<VeevaArchivingJobInfoDTO> CMS_CreateVeevaArchivingJobsAsync(string folderId, string cmsId = default, bool? useZip = default, System.Threading.CancellationToken cancellationToken = default);

        VeevaArchivingJobInfoDTO CMS_VeevaArchivingFromPathPreview(string submissionId, string path, string cmsId = default, bool? useZip = default);

        System.Threading.Tasks.Task<VeevaArchivingJobInfoDTO> CMS_VeevaArchivingFromPathPreviewAsync(string submissionId, string path, string cmsId = default, bool? useZip = default, System.Threading.CancellationToken cancellationToken = default);

        VeevaArchivingJobInfoDTO CMS_CreateVeevaArchivingJobsFromPath(string submissionId, string path, string cmsId = default, bool? useZip = default, string jobDescription = default);

        System.Threading.Tasks.Task<VeevaArchivingJobInfoDTO> CMS_CreateVeevaArchivingJobsFromPathAsync(string submissionId, string path, string cmsId = default, bool? useZip = default, string jobDescription = default, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.ICollection<ConfiguredCMSSystemDTO> Configuration_GetConfiguredCMSSystem();

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ConfiguredCMSSystemDTO>> Configuration_GetConfiguredCMSSystemAsync(System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.ICollection<ConfiguredCMSArchiveLocationDTO> Configuration_GetConfiguredCMSArchiveLocations(SystemTypeEnumDTO? systemType = default);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ConfiguredCMSArchiveLocationDTO>> Configuration_GetConfiguredCMSArchiveLocationsAsync(SystemTypeEnumDTO? systemType = default, System.Threading.CancellationToken cancellationToken = default);

        FileResponse Content_DownloadFile(string fileName);

        System.Threading.Tasks.Task<FileResponse> Content_DownloadFileAsync(string fileName, System.Threading.CancellationToken cancellationToken = default);

        bool Content_DeleteFileFromTemp(string destinationFile);

        System.Threading.Tasks.Task<bool> Content_DeleteFileFromTempAsync(string destinationFile, System.Threading.CancellationToken cancellationToken = default);

        bool Content_UploadFile(FileLocationTypeEnumDTO fileLocation, string destinationFile, bool? unzip = default, FileParameter file = default);

        System.Threading.Tasks.Task<bool> Content_UploadFileAsync(FileLocationTypeEnumDTO fileLocation, string destinationFile, bool? unzip = default, FileParameter file = default, System.Threading.CancellationToken cancellationToken = default);

        bool Content_CanUploadTo(FileLocationTypeEnumDTO fileLocation);

        System.Threading.Tasks.Task<bool> Content_CanUploadToAsync(FileLocationTypeEnumDTO fileLocation, System.Threading.CancellationToken cancellationToken = default);

        CMSDocumentDTO Document_GetCMSDocument(CMSDragDropInfoDTO dragDropInfo, RenditionSelectionDTO? renditionSelection = default);

        System.Threading.Tasks.Task<CMSDocumentDTO> Document_GetCMSDocumentAsync(CMSDragDropInfoDTO dragDropInfo, RenditionSelectionDTO? renditionSelection = default, System.Threading.CancellationToken cancellationToken = default);

        CMSDocumentDTO Document_GetCMSDocumentByKeys(string cmsId, System.Collections.Generic.IDictionary<GetCMSDocumentKeyEnumDTO, string> cmsKeys, bool? getPDF = default);

        System.Threading.Tasks.Task<CMSDocumentDTO> Document_GetCMSDocumentByKeysAsync(string cmsId, System.Collections.Generic.IDictionary<GetCMSDocumentKeyEnumDTO, string> cmsKeys, bool? getPDF = default, System.Threading.CancellationToken cancellationToken = default);

        string Document_GetDocumentContentPath(string objectId, bool? processXml = default);

        System.Threading.Tasks.Task<string> Document_GetDocumentContentPathAsync(string objectId, bool? processXml = default, System.Threading.CancellationToken cancellationToken = default);

        string Document_GetDocumentContentPathByReferencedFile(string referencedFile, string cmsId = default, bool? directAccess = default, string existingFileHint = default);

        System.Threading.Tasks.Task<string> Document_GetDocumentContentPathByReferencedFileAsync(string referencedFile, string cmsId = default, bool? directAccess = default, string existingFileHint = default, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.ICollection<CMSDocumentDTO> Document_GetLatestVersion(string objectId, bool? latestVersionNumberOnly = default);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<CMSDocumentDTO>> Document_GetLatestVersionAsync(string objectId, bool? latestVersionNumberOnly = default, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.ICollection<CMSRenditionInfoDTO> Document_GetAvailableRenditions(CMSDragDropInfoDTO dragDropInfo);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<CMSRenditionInfoDTO>> Document_GetAvailableRenditionsAsync(CMSDragDropInfoDTO dragDropInfo, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.ICollection<CMSDocumentDTO> Document_GetChildDocuments(GetChildDocumentsRequestDTO getChildDocuments);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<CMSDocumentDTO>> Document_GetChildDocumentsAsync(GetChildDocumentsRequestDTO getChildDocuments, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.IDictionary<string,System.Collections.Generic.ICollection<string>> Document_GetObjectsAtRelativeLocations(string objectId, System.Collections.Generic.IEnumerable<string> relativePaths);

        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string,System.Collections.Generic.ICollection<string>>> Document_GetObjectsAtRelativeLocationsAsync(string objectId, System.Collections.Generic.IEnumerable<string> relativePaths, System.Threading.CancellationToken cancellationToken = default);

        bool Document_HasContentAccess(string objectId);

        System.Threading.Tasks.Task<bool> Document_HasContentAccessAsync(string objectId, System.Threading.CancellationToken cancellationToken = default);

        bool Document_EnsureLoggedIn(string objectId);

        System.Threading.Tasks.Task<bool> Document_EnsureLoggedInAsync(string objectId, System.Threading.CancellationToken cancellationToken = default);

        bool Document_UpdateContentProperties(string objectId);

        System.Threading.Tasks.Task<bool> Document_UpdateContentPropertiesAsync(string objectId, System.Threading.CancellationToken cancellationToken = default);

        bool Document_UpdateAttributes(string objectId);

        System.Threading.Tasks.Task<bool> Document_UpdateAttributesAsync(string objectId, System.Threading.CancellationToken cancellationToken = default);

        bool Document_CreateAuditTrailEvent36(string objectId, AuditTrailInfoRequestDTO auditData);

        System.Threading.Tasks.Task<bool> Document_CreateAuditTrailEvent36Async(string objectId, AuditTrailInfoRequestDTO auditData, System.Threading.CancellationToken cancellationToken = default);

        string Document_CopyDocumentContents(string sourceObjectId, string destinationObjectId);

        System.Threading.Tasks.Task<string> Document_CopyDocumentContentsAsync(string sourceObjectId, string destinationObjectId, System.Threading.CancellationToken cancellationToken = default);

        bool Document_ExportObjectToCMS(string cmsId, string objectId);

        System.Threading.Tasks.Task<bool> Document_ExportObjectToCMSAsync(string cmsId, string objectId, System.Threading.CancellationToken cancellationToken = default);

        bool Document_Ping();

        System.Threading.Tasks.Task<bool> Document_PingAsync(System.Threading.CancellationToken cancellationToken = default);

        [System.Obsolete]
        bool DocuRender_CreatePDFRendition(string objectId, string template, string renditionIdentifier = default, bool? replaceExistingPDF = default, int? jobOwner = default);

        [System.Obsolete]
        System.Threading.Tasks.Task<bool> DocuRender_CreatePDFRenditionAsync(string objectId, string template, string renditionIdentifier = default, bool? replaceExistingPDF = default, int? jobOwner = default, System.Threading.CancellationToken cancellationToken = default);

        string DocuRender_RegisterPDFRendition(string sourceObjectId, string renditionFile, string userId, string renditionIdentifier = default, bool? replaceExistingPDF = default);

        System.Threading.Tasks.Task<string> DocuRender_RegisterPDFRenditionAsync(string sourceObjectId, string renditionFile, string userId, string renditionIdentifier = default, bool? replaceExistingPDF = default, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.IDictionary<ObjectLevelsEnumDTO,string> Registration_RegisterCMSDocument(CMSDocumentDTO document, bool? getContent = default);

        System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<ObjectLevelsEnumDTO,string>> Registration_RegisterCMSDocumentAsync(CMSDocumentDTO document, bool? getContent = default, System.Threading.CancellationToken cancellationToken = default);

        string Registration_RegisterNewRendition(string sourceObjectId, string renditionFile, string userId, string renditionIdentifier = default, int? lockOption = default);

        System.Threading.Tasks.Task<string> Registration_RegisterNewRenditionAsync(string sourceObjectId, string renditionFile, string userId, string renditionIdentifier = default, int? lockOption = default, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.ICollection<CMSDragDropInfoDTO> Registration_GetDragDropInfo(System.Collections.Generic.IDictionary<string,string> registrationData);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<CMSDragDropInfoDTO>> Registration_GetDragDropInfoAsync(System.Collections.Generic.IDictionary<string,string> registrationData, System.Threading.CancellationToken cancellationToken = default);

        APIDropPasteValidationInfoDTO Registration_Validate(System.Collections.Generic.IDictionary<string,string> registrationData, bool? checkContainersPresent = default);

        System.Threading.Tasks.Task<APIDropPasteValidationInfoDTO> Registration_ValidateAsync(System.Collections.Generic.IDictionary<string,string> registrationData, bool? checkContainersPresent = default, System.Threading.CancellationToken cancellationToken = default);

        APIRegistrationPreviewInfoDTO Registration_Preview(System.Collections.Generic.IDictionary<string,string> registrationData, bool? includeNumberDocuments = default, bool? includeAvailableRenditions = default);

        System.Threading.Tasks.Task<APIRegistrationPreviewInfoDTO> Registration_PreviewAsync(System.Collections.Generic.IDictionary<string,string> registrationData, bool? includeNumberDocuments = default, bool? includeAvailableRenditions = default, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.ICollection<APIRegistrationInfoDTO> Registration_Execute(System.Collections.Generic.IDictionary<string,string> registrationData, RenditionSelectionDTO? renditionToUse = default, string selectedRendition = default, bool? getContent = default);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<APIRegistrationInfoDTO>> Registration_ExecuteAsync(System.Collections.Generic.IDictionary<string,string> registrationData, RenditionSelectionDTO? renditionToUse = default, string selectedRendition = default, bool? getContent = default, System.Threading.CancellationToken cancellationToken = default);

        bool StorageService_CommitTusUpload(string locationId, string path, string uploadId);

        System.Threading.Tasks.Task<bool> StorageService_CommitTusUploadAsync(string locationId, string path, string uploadId, System.Threading.CancellationToken cancellationToken = default);

        bool StorageService_ExtractTusUpload(string locationId, string path);

        System.Threading.Tasks.Task<bool> StorageService_ExtractTusUploadAsync(string locationId, string path, System.Threading.CancellationToken cancellationToken = default);

        bool StorageService_DeleteTusUpload(string locationId, string path);

        System.Threading.Tasks.Task<bool> StorageService_DeleteTusUploadAsync(string locationId, string path, System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.ICollection<ValidationLogEntryDTO> Validation_Service();

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ValidationLogEntryDTO>> Validation_ServiceAsync(System.Threading.CancellationToken cancellationToken = default);

        System.Collections.Generic.ICollection<ValidationLogEntryDTO> Validation_CMSAccess(ConfiguredCMSSystemDTO cmsSystem);

        System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ValidationLogEntryDTO>> Validation_CMSAccessAsync(ConfiguredCMSSystemDTO cmsSystem, System.Threading.CancellationToken cancellationToken = default);
    }
}

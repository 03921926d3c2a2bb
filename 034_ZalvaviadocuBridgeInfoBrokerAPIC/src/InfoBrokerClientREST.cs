/*
 * Adapts the IAccessAsync and IFileTransfer contracts onto a generated REST client built around a
 * caller-supplied HttpClient. Most methods pass their arguments straight to a matching _base call.
 * Some reorder parameters, pack arguments into request DTOs, swap null arguments for empty values,
 * or stop on blank IDs before any request is made. Several methods catch InfoBrokerApiException,
 * turn one HTTP status (404 or 204) into an empty string, empty sequence or null, and rethrow
 * every other status. Dictionary results are cast with as, so a result of another type comes back
 * as null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;

namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3
{
    /// <summary>
    /// Class for calling the InfoBroker API's as REST api services
    /// </summary>
    public partial class InfoBrokerClientREST : IAccessAsync, IFileTransfer
    {
        /// <summary>
        /// Generated client that performs each HTTP request; it is assigned once in the constructor
        /// and shared by the wrapper methods below.
        /// </summary>
        private readonly InfoBrokerServiceClientGenerated _base;
        public static string ServiceName => "InfobrokerService";

        /// <summary>
        /// The HttpClient is handed to the generated client as is, so its base address and headers
        /// are whatever the caller set up.
        /// </summary>
        public InfoBrokerClientREST(HttpClient httpClient)
        {
            _base = new InfoBrokerServiceClientGenerated(httpClient);
        }


        #region Command Requests

        public IEnumerable<ConfiguredCMSSystemDTO> GetConfiguredCMSSystems()
        {
            return _base.Configuration_GetConfiguredCMSSystem();
        }

        public IEnumerable<ConfiguredCMSArchiveLocationDTO> GetConfiguredCMSArchiveLocations(SystemTypeEnumDTO systemType = SystemTypeEnumDTO.Veeva)
        {
            return _base.Configuration_GetConfiguredCMSArchiveLocations(systemType);
        }

        public bool Login(CMSLoginInfoDTO credentials)
        {
            return _base.CMS_Login(credentials);
        }

        public bool Logout()
        {
            return _base.CMS_Logout();
        }

        public bool EnsureLoggedIn(string objectID)
        {
            return _base.Document_EnsureLoggedIn(objectID);
        }

        /// <summary>
        /// Sends objectID and processXml to the content-path endpoint and returns the path string
        /// the server reports for the document's content.
        /// </summary>
        public string GetDocumentContent(string objectID, bool directAccess, bool processXml = false, bool automaticCMSlogin = false)
        {
            return _base.Document_GetDocumentContentPath(objectID, processXml);
        }

        /// <summary>
        /// Awaitable counterpart of GetDocumentContent with the same forwarding; the await unwraps
        /// the generated task's result.
        /// </summary>
        public async Task<string> GetDocumentContentAsync(string objectID, bool directAccess, bool processXml = false, bool automaticCMSLogin = false)
        {
            return await _base.Document_GetDocumentContentPathAsync(objectID, processXml);
        }

        public string GetDocumentContentByReferencedFile(string referencedFile, bool directAccess, string CMSId, string existingFileHint = "")
        {
            // The generated call expects CMSId before directAccess, unlike this method's
            // signature, so the arguments are reordered here.
            return _base.Document_GetDocumentContentPathByReferencedFile(referencedFile, CMSId, directAccess, existingFileHint);
        }

        public bool HasContentAccess(string objectID)
        {
            return _base.Document_HasContentAccess(objectID);
        }

        public CMSDocumentDTO GetCMSDocument(CMSDragDropInfoDTO dragDropInfo, RenditionSelectionDTO renditionSelection)
        {
            return _base.Document_GetCMSDocument(dragDropInfo, renditionSelection);
        }

        public CMSDocumentDTO GetCMSDocumentByKeys(string cmsId, Dictionary<GetCMSDocumentKeyEnumDTO, string> cmsKeys, bool getPDF)
        {
            return _base.Document_GetCMSDocumentByKeys(cmsId, cmsKeys, getPDF);
        }

        public IEnumerable<CMSDocumentDTO> GetChildDocuments(CMSDragDropInfoDTO dragDropInfo, CMSDocumentDTO parentDocument, RenditionSelectionDTO renditionSelection)
        {
            // The generated endpoint takes a single request object, so the three arguments are
            // bundled before the call.
            var request = new GetChildDocumentsRequestDTO(dragDropInfo, parentDocument, renditionSelection);

            return _base.Document_GetChildDocuments(request);
        }

        public IEnumerable<CMSDocumentDTO> GetLatestVersions(string objectID, bool latestVersionNumberOnly = false)
        {
            var result = _base.Document_GetLatestVersion(objectID, latestVersionNumberOnly);

            // The list is returned only when none of its entries has SystemType Veeva; one Veeva
            // entry empties the whole answer. Example: [Veeva, other] gives an empty sequence,
            // while [other, other] is returned unchanged.
            if (!result.Where(v => v.SystemType == SystemTypeEnumDTO.Veeva).Any())
            {
                return result;
            }

            return Enumerable.Empty<CMSDocumentDTO>();
        }

        public IEnumerable<CMSRenditionInfoDTO> GetAvailableRenditions(CMSDragDropInfoDTO dragDropInfo)
        {
            return _base.Document_GetAvailableRenditions(dragDropInfo);
        }

        public Dictionary<ObjectLevelsEnumDTO, string> RegisterCMSDocument(CMSDocumentDTO document, bool getContent)
        {
            // The as cast yields null instead of throwing when the generated client returns some
            // other IDictionary implementation, so callers must handle a null map.
            return _base.Registration_RegisterCMSDocument(document, getContent) as Dictionary<ObjectLevelsEnumDTO, string>;
        }

        public bool UpdateAttributes(string objectID)
        {
            // Null or empty IDs return false without contacting the server, so false can mean
            // either a server-reported false or a skipped call.
            if (string.IsNullOrEmpty(objectID))
            {
                return false;
            }
            return _base.Document_UpdateAttributes(objectID);
        }

        public async Task<bool> UpdateAttributesAsync(string objectID)
        {
            // Same guard as the synchronous version, returning a completed false before any
            // request is issued.
            if (string.IsNullOrEmpty(objectID))
            {
                return false;
            }
            return await _base.Document_UpdateAttributesAsync(objectID);
        }

        public bool UpdateContentProperties(string objectId)
        {
            // Null or empty IDs short-circuit to false and no request is sent.
            if (string.IsNullOrEmpty(objectId))
            {
                return false;
            }
            return _base.Document_UpdateContentProperties(objectId);
        }

        public async Task<bool> UpdateContentPropertiesAsync(string objectId)
        {
            // Mirrors the synchronous guard so both variants treat a blank ID the same way.
            if (string.IsNullOrEmpty(objectId))
            {
                return false;
            }
            return await _base.Document_UpdateContentPropertiesAsync(objectId);
        }

        public bool UpdateCMSAssets(string CMSId = null)
        {
            // A null CMSId is forwarded unchanged rather than replaced.
            return _base.CMS_UpdateCMSAssets(CMSId);
        }

        public string GetCMSLocationURI(string CMSId, string path, bool parent = false)
        {

            try
            {
                return _base.CMS_GetLocationURI(CMSId, path, parent);
            }
            catch (InfoBrokerApiException iae)
            {
                // A 404 from the location lookup is reported as an empty string, so callers test
                // for string.Empty rather than catching an exception.
                if (iae.StatusCode == 404)
                {
                    return string.Empty;
                }
                // Any other status is rethrown with a bare throw, so the original stack trace
                // stays intact.
                throw;
            }
        }

        public Dictionary<string, IEnumerable<string>> GetObjectsAtRelativeLocations(string sourceObjectId, IEnumerable<string> relativePaths)
        {
            // Each value sequence is copied into a new List, so the returned dictionary holds
            // ready-built lists; for example, a key with values a and b maps to a two-item list.
            return _base.Document_GetObjectsAtRelativeLocations(sourceObjectId, relativePaths).ToDictionary(kv => kv.Key, kv => new List<string>(kv.Value) as IEnumerable<string>);
        }

        public IEnumerable<ValidationLogEntryDTO> ValidateInfoBroker()
        {
            return _base.Validation_Service();
        }

        public IEnumerable<ValidationLogEntryDTO> ValidateCMSAccess(ConfiguredCMSSystemDTO cmsSystem)
        {
            return _base.Validation_CMSAccess(cmsSystem);
        }

        /// <summary>
        /// The Obsolete attribute makes each compile against this method emit a warning pointing to
        /// RegisterPDFRendition.
        /// </summary>
        [Obsolete("CreatePDFRendition is deprecated, please use RegisterPDFRendition instead.")]
        public bool CreatePDFRendition(string objectId, string template, string renditionIdentifier, bool replaceExistingPDF = false, int jobOwner = -1)
        {
            return _base.DocuRender_CreatePDFRendition(objectId, template, renditionIdentifier, replaceExistingPDF, jobOwner);
        }

        public string RegisterPDFRendition(string userId, string sourceObjectId, string renditionIdentifier, string renditionFile, bool replaceExistingPDF)
        {
            // The generated signature puts sourceObjectId and renditionFile ahead of userId, so
            // the arguments are reordered to match.
            return _base.DocuRender_RegisterPDFRendition(sourceObjectId, renditionFile, userId, renditionIdentifier, replaceExistingPDF);
        }

        public string RegisterNewRendition(string userId, string sourceObjectId, string renditionIdentifier, string renditionFile, int lockOption = 0)
        {
            // Same reordering as RegisterPDFRendition, with lockOption passed in last position.
            return _base.Registration_RegisterNewRendition(sourceObjectId, renditionFile, userId, renditionIdentifier, lockOption);
        }

        public Dictionary<CMSArchiveInfoEnumDTO, object> GetCMSArchiveInfo(string CMSId, string archiveId)
        {
            // As with RegisterCMSDocument, the as cast gives null if the result is not a
            // Dictionary with exactly this key and value type.
            return _base.CMS_GetArchiveInfo(CMSId, archiveId) as Dictionary<CMSArchiveInfoEnumDTO, object>;
        }

        public bool ExportObjectToCMS(string CMSId, string objectId)
        {
            return _base.Document_ExportObjectToCMS(CMSId, objectId);
        }

        public Dictionary<string, object> ExportToCMSArchive(string CMSId, string sourceFile, string targetFile, Dictionary<string, object> attributes = null)
        {
            // A null attribute map is replaced by an empty one, so the generated call always
            // receives a dictionary.
            if (attributes == null)
            {
                attributes = new Dictionary<string, object>();
            }

            return _base.CMS_ExportFileToArchive(CMSId, sourceFile, targetFile, attributes) as Dictionary<string, object>;
        }

        public void CreateAuditTrailEvent36(string id, AuditTrailEventTypeEnumDTO eventType, string data1 = "", string data2 = "", string data3 = "")
        {
            // Null data strings are turned into empty strings, so the request DTO never carries a
            // null in these three fields.
            var auditTrailInfoDTO = new AuditTrailInfoRequestDTO(eventType, data1 ?? string.Empty, data2 ?? string.Empty, data3 ?? string.Empty);
            _base.Document_CreateAuditTrailEvent36(id, auditTrailInfoDTO);
        }

        public VeevaArchivingJobInfoDTO VeevaArchivingPreview(string folderId, string cmsId = null)
        {
            return _base.CMS_VeevaArchivingPreview(folderId, cmsId);
        }
        public VeevaArchivingJobInfoDTO CreateVeevaArchivingJobs(string folderId, string cmsId = null, bool? useZip = null)
        {
            return _base.CMS_CreateVeevaArchivingJobs(folderId, cmsId, useZip);
        }

        public string CopyDocumentContent(string sourceObjectID, string destinationObjectID)
        {
            return _base.Document_CopyDocumentContents(sourceObjectID, destinationObjectID);
        }

        public bool Ping()
        {
            return _base.Document_Ping();
        }

        public IEnumerable<CMSDragDropInfoDTO> GetDragDropInfo(Dictionary<string, string> registrationData)
        {
            // HACK:
            // - for some reason server returns 204 while the user has access to an object
            // - so we need to convert the 204 into an exception and handle this here
            try
            {
                return _base.Registration_GetDragDropInfo(registrationData);
            }
            catch (InfoBrokerApiException iae)
            {
                // Here a 204 ends as an empty sequence, which the caller cannot tell apart from a
                // server answer with no entries.
                if (iae.StatusCode == 204)
                {
                    return Enumerable.Empty<CMSDragDropInfoDTO>();
                }
                throw;
            }
        }

        public APIDropPasteValidationInfoDTO RegistrationValidation(Dictionary<string, string> registrationData, bool checkContainers = true)
        {
            // HACK:
            // - for some reason server returns 204 while the user has access to an object
            // - so we need to convert the 204 into an exception and handle this here
            try
            {
                return _base.Registration_Validate(registrationData, checkContainers);
            }
            catch (InfoBrokerApiException iae)
            {
                // Returning null means callers must null-check the validation info before reading
                // it.
                if (iae.StatusCode == 204)
                {
                    return null;
                }
                throw;
            }
        }

        public APIRegistrationPreviewInfoDTO RegistrationPreview(Dictionary<string, string> registrationData, bool includeNumberDocuments,
                                                                 bool includeRenditions)
        {
            // HACK:
            // - for some reason server returns 204 while the user has access to an object
            // - so we need to convert the 204 into an exception and handle this here
            try
            {
                return _base.Registration_Preview(registrationData, includeNumberDocuments, includeRenditions);
            }
            catch (InfoBrokerApiException iae)
            {
                // Preview likewise yields null on 204, so its result needs a null check too.
                if (iae.StatusCode == 204)
                {
                    return null;
                }
                throw;
            }
        }

        public IEnumerable<APIRegistrationInfoDTO> RegistrationExecute(Dictionary<string, string> registrationData,
                                                                       RenditionSelectionDTO renditionToUse, string selectedRendition, bool getContent)
        {
            // HACK:
            // - for some reason server returns 204 while the user has access to an object
            // - so we need to convert the 204 into an exception and handle this here
            try
            {
                return _base.Registration_Execute(registrationData, renditionToUse, selectedRendition, getContent);
            }
            catch (InfoBrokerApiException iae)
            {
                // Execute yields an empty sequence on 204, matching GetDragDropInfo rather than
                // the null of the other two registration calls.
                if (iae.StatusCode == 204)
                {
                    return Enumerable.Empty<APIRegistrationInfoDTO>();
                }
                throw;
            }
        }

        #endregion

        #region Docutransfer requests

        public void CanUploadTo(FileLocationTypeEnumDTO location, string userId = null)
        {
            // With no return value, a refusal can only surface as an exception from the generated
            // call.
            _base.Content_CanUploadTo(location);
        }

        public void UploadFile(FileTransferMessageDTO request)
        {
            // FileParameter wraps the upload stream and labels it with ReferencedFile, which is
            // also passed as its own argument together with FileLocation and unZip.
            _base.Content_UploadFile(request.FileLocation, request.ReferencedFile, request.unZip, new FileParameter(request.FileByteStream, request.ReferencedFile));
        }

        public Stream DownloadFile(string fileName)
        {
            // Only the Stream of the generated response is handed back; the caller reads the
            // content from it.
            return _base.Content_DownloadFile(fileName).Stream;
        }

        public void DeleteFile(FileTransferMessageDTO request)
        {
            // Only ReferencedFile identifies the file to delete from temporary storage; the other
            // request fields are not sent.
            _base.Content_DeleteFileFromTemp(request.ReferencedFile);
        }

        public bool CommitTusUpload(string locationId, string path, string uploadId)
        {
            // The Tus operations below forward locationId and path, plus uploadId for the commit,
            // and return the server's boolean result.
            return _base.StorageService_CommitTusUpload(locationId, path, uploadId);
        }

        public bool ExtractTusUpload(string locationId, string path)
        {
            return _base.StorageService_ExtractTusUpload(locationId, path);
        }

        public bool DeleteTusUpload(string locationId, string path)
        {
            return _base.StorageService_DeleteTusUpload(locationId, path);
        }

        #endregion
    }
}

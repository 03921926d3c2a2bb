using System.Collections.Generic;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;

namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3
{
    /// <summary>
    /// This is the synchronous contract for broker operations. The REST implementation maps some
    /// status codes (404, 204) to empty or null results instead of throwing, so callers must handle
    /// those values.
    /// </summary>
    public interface IAccess
    {
        /// <summary>
        /// Make sure that the user is logged in into the given cms
        /// </summary>
        bool EnsureLoggedIn(string objectID);

        /// <summary>
        /// Get's the document content
        /// </summary>
        /// <param name="objectID">The ObjectID of the document</param>
        /// <param name="directAccess">Automatic / direct access</param>
        /// <param name="processXml">processXMl flag</param>
        /// <returns>The name of the file containing the content after success, otherwise string.Empty</returns>
        string GetDocumentContent(string objectID, bool directAccess, bool processXml = false, bool automaticCMSlogin = false);

        /// <summary>
        /// Returns the content path for a file the CMS references; existingFileHint defaults to
        /// empty when the caller has no hint.
        /// </summary>
        string GetDocumentContentByReferencedFile(string referencedFile, bool directAccess, string CMSId, string existingFileHint = "");

		/// <summary>
		/// Gets flags whether a user has content access to the document
		/// </summary>
		/// <param name="objectID">The ObjectID of the document</param>
		/// <returns>Flags whether the user has content access or not</returns>
		bool HasContentAccess(string objectID);

        IEnumerable<ConfiguredCMSSystemDTO> GetConfiguredCMSSystems();

        /// <summary>
        /// If no system type is given, Veeva archive locations are requested.
        /// </summary>
        IEnumerable<ConfiguredCMSArchiveLocationDTO> GetConfiguredCMSArchiveLocations(SystemTypeEnumDTO systemType = SystemTypeEnumDTO.Veeva);

		/// <summary>
		/// Gets the Legacy CMS Information
		/// </summary>
		/// <param name="dragDropInfo">The DropPatse info in Archive format</param>
		/// <returns>The document with the requested metadata</returns>
		CMSDocumentDTO GetCMSDocument(CMSDragDropInfoDTO dragDropInfo, RenditionSelectionDTO renditionSelection);

        /// <summary>
        /// cmsKeys identifies the document within the CMS named by cmsId; getPDF asks for the PDF
        /// form.
        /// </summary>
        CMSDocumentDTO GetCMSDocumentByKeys(string cmsId, Dictionary<GetCMSDocumentKeyEnumDTO, string> cmsKeys,
                                            bool getPDF);

		/// <summary>
		/// Gets the Legacy CMS Information
		/// </summary>
		/// <param name="dragDropInfo">The DropPatse info in Archive format</param>
		/// <param name="parentDocument">The parent document which all child documents will be returned for</param>
		/// <returns>The documents with the requested metadata</returns>
		IEnumerable<CMSDocumentDTO> GetChildDocuments(CMSDragDropInfoDTO dragDropInfo,CMSDocumentDTO parentDocument, RenditionSelectionDTO renditionSelection);

	    /// <summary>
        /// Gets the Veeva document metadata
        /// </summary>
        /// <param name="objectID">The ObjectID</param>
        /// <returns>The documents metadata</returns>
        IEnumerable<CMSDocumentDTO> GetLatestVersions(string objectID, bool latestVersionNumberOnly = false);

		/// <summary>
		/// Get's the CMS renditions from a particular assigned object.
		/// </summary>
		/// <param name="dragDropInfo">The DropPatse info in Archive format</param>
		IEnumerable<CMSRenditionInfoDTO> GetAvailableRenditions(CMSDragDropInfoDTO dragDropInfo);

        /// <summary>
        /// Login into CMS system using Header credentials (cmsloginInfo)
        /// </summary>
        bool Login(CMSLoginInfoDTO credentials);

        /// <summary>
        /// Logs out user from CMS system
        /// </summary>
        bool Logout();

        /// <summary>
        /// Register cms document ass an container in the Enterprise Archive
        /// </summary>
        /// <param name="document">The CMS Document</param>
        /// <param name="getContent">Flag that indicates to init the document content or just the properties.</param>
        Dictionary<ObjectLevelsEnumDTO, string> RegisterCMSDocument(CMSDocumentDTO document, bool getContent);

        /// <summary>
        /// Update the attribute of an archive object
        /// </summary>
        bool UpdateAttributes(string objectID);

        /// <summary>
        /// A simple service method that returns back the service is running
        /// </summary>
        IEnumerable<ValidationLogEntryDTO> ValidateInfoBroker();

		/// <summary>
		/// Makes a validation of the CMS configuration agains a CMS Gateway
		/// </summary>
	    IEnumerable<ValidationLogEntryDTO> ValidateCMSAccess(ConfiguredCMSSystemDTO cmsSystem);
        /// <summary>
        /// This version of create pdf rendition will be use the NEW DocuRender Service if available.
        /// </summary>
        bool CreatePDFRendition(string objectId, string template, string renditionIdentifier, bool replaceExistingPDF = false, int jobOwner = -2);

        /// <summary>
        /// The userId comes first here, but the REST implementation passes it to the service after
        /// the source object and file.
        /// </summary>
        string RegisterPDFRendition(string userId, string sourceObjectId, string renditionIdentifier, string renditionFile, bool replaceExistingPDF);

        /// <summary>
        /// lockOption defaults to 0, and the value is passed to the service unchanged.
        /// </summary>
        string RegisterNewRendition(string userId, string sourceObjectId, string renditionIdentifier, string renditionFile, int lockOption = 0);

        bool DirectCommand(InfoBrokerDirectCommandEnumDTO command);

        string CopyDocumentContent(string sourceObjectID, string destinationObjectID);

        bool UpdateContentProperties(string objectId);

        bool ExportObjectToCMS(string CMSId, string objectId);
        /// <summary>
        /// The REST implementation returns an empty string when the service reports that the
        /// location does not exist.
        /// </summary>
        string GetCMSLocationURI(string CMSId, string path, bool parent = false);

        /// <summary>
        /// Each relative path key maps to the object IDs found at that location.
        /// </summary>
        Dictionary<string, IEnumerable<string>> GetObjectsAtRelativeLocations(string sourceObjectId, IEnumerable<string> relativePaths);

        Dictionary<CMSArchiveInfoEnumDTO, object> GetCMSArchiveInfo(string CMSId, string archiveId);

        /// <summary>
        /// A null attributes argument is allowed; the REST implementation sends an empty map
        /// instead.
        /// </summary>
        Dictionary<string, object> ExportToCMSArchive(string CMSId, string sourceFile, string targetFile, Dictionary<string, object> attributes = null);
        /// <summary>
        /// A null CMSId is passed through to the service as is.
        /// </summary>
        bool UpdateCMSAssets(string CMSId = null);

        bool BulkExportObjectToCMS(IEnumerable<string> objectIds, string attributeKey, string searchValue,
                                   string failedValue, string CMSId = null);

        void CreateAuditTrailEvent36(string id, AuditTrailEventTypeEnumDTO eventType, string data1 = "",
                                     string data2 = "", string data3 = "");

        VeevaArchivingJobInfoDTO VeevaArchivingPreview(string folderId, string cmsId = null);
        /// <summary>
        /// A null useZip leaves the choice to the service.
        /// </summary>
        VeevaArchivingJobInfoDTO CreateVeevaArchivingJobs(string folderId, string cmsId = null, bool? useZip = null);
        bool Ping();

        IEnumerable<CMSDragDropInfoDTO> GetDragDropInfo(Dictionary<string, string> registrationData);

        /// <summary>
        /// May return null when the service answers with no content.
        /// </summary>
        APIDropPasteValidationInfoDTO RegistrationValidation(Dictionary<string, string> registrationData,
                                                                    bool checkContainers = true);

        /// <summary>
        /// May return null when the service answers with no content.
        /// </summary>
        APIRegistrationPreviewInfoDTO RegistrationPreview(Dictionary<string, string> registrationData, 
                                                           bool includeNumberDocuments,
                                                      bool includeRenditions);

        /// <summary>
        /// Returns an empty sequence, not null, when the service answers with no content.
        /// </summary>
        IEnumerable<APIRegistrationInfoDTO> RegistrationExecute(Dictionary<string, string> registrationData, 
                                                                RenditionSelectionDTO renditionToUse, 
                                                                string selectedRendition,
                                                                bool getContent);
    }
}

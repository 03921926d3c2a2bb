/*
 * Maps each InfoBroker operation to one HTTP request over a single injected HttpClient. Every
 * operation is a pair. The async method passes the HTTP method, the route, an array of alternating
 * query names and values, a flag that is true exactly when a body argument follows, that body and
 * the token to InfoBrokerApiRequest, whose type argument ties failures to InfoBrokerApiException.
 * The blocking method runs its async twin on the thread pool and waits for it. The class holds no
 * state beyond the HttpClient, and it neither creates nor disposes that client.
 */
namespace Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3
{
    using Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;
    using System = global::System;

    /// <summary>
    /// Implements IInfoBrokerServiceClientGenerated over the caller's HttpClient (its BaseAddress, default headers
    /// and lifetime apply). Routes, relative to the BaseAddress (query: scalar arguments; body: JSON;
    /// answer: JSON of the result, "file" = raw bytes, void = 200/204 with no body):
    /// <code>
    /// POST api/infobroker/CMS/Login  query: -  body: CMSLoginInfoDTO  answer: bool
    /// POST api/infobroker/CMS/Logout  query: -  body: -  answer: bool
    /// POST api/infobroker/CMS/UpdateCMSAssets  query: cmsId  body: -  answer: bool
    /// GET  api/infobroker/CMS/GetLocationURI  query: cmsId, path, parent  body: -  answer: string
    /// POST api/infobroker/CMS/ExportFileToArchive  query: cmsId, sourceFile, targetLocation  body: IDictionary{string, object}  answer: IDictionary{string, object}
    /// GET  api/infobroker/CMS/GetArchiveInfo  query: cmsId, archiveId  body: -  answer: IDictionary{CMSArchiveInfoEnumDTO,object}
    /// POST api/infobroker/CMS/VeevaArchivingPreview  query: folderId, cmsId, useZip  body: -  answer: VeevaArchivingJobInfoDTO
    /// POST api/infobroker/CMS/CreateVeevaArchivingJobs  query: folderId, cmsId, useZip  body: -  answer: VeevaArchivingJobInfoDTO
    /// POST api/infobroker/CMS/VeevaArchivingFromPathPreview  query: submissionId, path, cmsId, useZip  body: -  answer: VeevaArchivingJobInfoDTO
    /// POST api/infobroker/CMS/CreateVeevaArchivingJobsFromPath  query: submissionId, path, cmsId, useZip, jobDescription  body: -  answer: VeevaArchivingJobInfoDTO
    /// GET  api/infobroker/Configuration/GetConfiguredCMSSystem  query: -  body: -  answer: ICollection{ConfiguredCMSSystemDTO}
    /// GET  api/infobroker/Configuration/GetConfiguredCMSArchiveLocations  query: systemType  body: -  answer: ICollection{ConfiguredCMSArchiveLocationDTO}
    /// GET  api/infobroker/Content/DownloadFile  query: fileName  body: -  answer: file
    /// POST api/infobroker/Content/DeleteFileFromTemp  query: destinationFile  body: -  answer: bool
    /// POST api/infobroker/Content/UploadFile  query: fileLocation, destinationFile, unzip, fileName  body: stream  answer: bool
    /// GET  api/infobroker/Content/CanUploadTo  query: fileLocation  body: -  answer: bool
    /// POST api/infobroker/Document/GetCMSDocument  query: renditionSelection  body: CMSDragDropInfoDTO  answer: CMSDocumentDTO
    /// POST api/infobroker/Document/GetCMSDocumentByKeys  query: cmsId, getPDF  body: IDictionary{GetCMSDocumentKeyEnumDTO, string}  answer: CMSDocumentDTO
    /// GET  api/infobroker/Document/GetDocumentContentPath  query: objectId, processXml  body: -  answer: string
    /// GET  api/infobroker/Document/GetDocumentContentPathByReferencedFile  query: referencedFile, cmsId, directAccess, existingFileHint  body: -  answer: string
    /// GET  api/infobroker/Document/GetLatestVersion  query: objectId, latestVersionNumberOnly  body: -  answer: ICollection{CMSDocumentDTO}
    /// POST api/infobroker/Document/GetAvailableRenditions  query: -  body: CMSDragDropInfoDTO  answer: ICollection{CMSRenditionInfoDTO}
    /// POST api/infobroker/Document/GetChildDocuments  query: -  body: GetChildDocumentsRequestDTO  answer: ICollection{CMSDocumentDTO}
    /// POST api/infobroker/Document/GetObjectsAtRelativeLocations  query: objectId  body: IEnumerable{string}  answer: IDictionary{string,ICollection{string}}
    /// GET  api/infobroker/Document/HasContentAccess  query: objectId  body: -  answer: bool
    /// POST api/infobroker/Document/EnsureLoggedIn  query: objectId  body: -  answer: bool
    /// POST api/infobroker/Document/UpdateContentProperties  query: objectId  body: -  answer: bool
    /// POST api/infobroker/Document/UpdateAttributes  query: objectId  body: -  answer: bool
    /// POST api/infobroker/Document/CreateAuditTrailEvent36  query: objectId  body: AuditTrailInfoRequestDTO  answer: bool
    /// POST api/infobroker/Document/CopyDocumentContents  query: sourceObjectId, destinationObjectId  body: -  answer: string
    /// POST api/infobroker/Document/ExportObjectToCMS  query: cmsId, objectId  body: -  answer: bool
    /// GET  api/infobroker/Document/Ping  query: -  body: -  answer: bool
    /// POST api/infobroker/DocuRender/CreatePDFRendition  query: objectId, template, renditionIdentifier, replaceExistingPDF, jobOwner  body: -  answer: bool
    /// POST api/infobroker/DocuRender/RegisterPDFRendition  query: sourceObjectId, renditionFile, userId, renditionIdentifier, replaceExistingPDF  body: -  answer: string
    /// POST api/infobroker/Registration/RegisterCMSDocument  query: getContent  body: CMSDocumentDTO  answer: IDictionary{ObjectLevelsEnumDTO,string}
    /// POST api/infobroker/Registration/RegisterNewRendition  query: sourceObjectId, renditionFile, userId, renditionIdentifier, lockOption  body: -  answer: string
    /// POST api/infobroker/Registration/GetDragDropInfo  query: -  body: IDictionary{string,string}  answer: ICollection{CMSDragDropInfoDTO}
    /// POST api/infobroker/Registration/Validate  query: checkContainersPresent  body: IDictionary{string,string}  answer: APIDropPasteValidationInfoDTO
    /// POST api/infobroker/Registration/Preview  query: includeNumberDocuments, includeAvailableRenditions  body: IDictionary{string,string}  answer: APIRegistrationPreviewInfoDTO
    /// POST api/infobroker/Registration/Execute  query: renditionToUse, selectedRendition, getContent  body: IDictionary{string,string}  answer: ICollection{APIRegistrationInfoDTO}
    /// POST api/infobroker/StorageService/CommitTusUpload  query: locationId, path, uploadId  body: -  answer: bool
    /// POST api/infobroker/StorageService/ExtractTusUpload  query: locationId, path  body: -  answer: bool
    /// POST api/infobroker/StorageService/DeleteTusUpload  query: locationId, path  body: -  answer: bool
    /// GET  api/infobroker/Validation/Service  query: -  body: -  answer: ICollection{ValidationLogEntryDTO}
    /// POST api/infobroker/Validation/CMSAccess  query: -  body: ConfiguredCMSSystemDTO  answer: ICollection{ValidationLogEntryDTO}
    /// </code>
    /// </summary>
    public partial class InfoBrokerServiceClientGenerated : IInfoBrokerServiceClientGenerated
    {
        /// <summary>
        /// Set once by the constructor and shared by every call. The routes are relative, so they
        /// resolve against this client's BaseAddress.
        /// </summary>
        private readonly System.Net.Http.HttpClient _httpClient;

        public InfoBrokerServiceClientGenerated(System.Net.Http.HttpClient httpClient)
        {
            // Stored as given, without a null check; the caller keeps ownership and lifetime of
            // the client.
            _httpClient = httpClient;
        }

        public bool CMS_Login(CMSLoginInfoDTO credentials)
        {
            // Task.Run starts the async call on a thread-pool thread, so its continuations don't
            // depend on a synchronization context that this blocked thread may hold.
            // GetAwaiter().GetResult() rethrows the call's own exception rather than an
            // AggregateException. Passing CancellationToken.None means the blocking forms can't be
            // cancelled; use the async form when cancellation is needed.
            return System.Threading.Tasks.Task.Run(async () => await CMS_LoginAsync(credentials, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> CMS_LoginAsync(CMSLoginInfoDTO credentials, System.Threading.CancellationToken cancellationToken = default)
        {
            // A null query array and a true flag: the credentials object is sent only as the JSON
            // body, so nothing from it is put into the URL.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/CMS/Login", null, true, credentials, cancellationToken);
        }

        public bool CMS_Logout()
        {
            // Same blocking pattern as CMS_Login: the calling thread waits until the async request
            // finishes or throws.
            return System.Threading.Tasks.Task.Run(async () => await CMS_LogoutAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> CMS_LogoutAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // Nothing but the route: null query array, false flag and null body. The request
            // carries only what the HttpClient itself adds, such as its default headers.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/CMS/Logout", null, false, null, cancellationToken);
        }

        public bool CMS_UpdateCMSAssets(string cmsId = default)
        {
            // Calling without an argument forwards the default null cmsId.
            return System.Threading.Tasks.Task.Run(async () => await CMS_UpdateCMSAssetsAsync(cmsId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> CMS_UpdateCMSAssetsAsync(string cmsId = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // A one-pair query array, ["cmsId", cmsId]. With the default, the pair is still handed
            // over holding null, and InfoBrokerApiRequest decides what that becomes in the URL.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/CMS/UpdateCMSAssets", new object[] { "cmsId", cmsId }, false, null, cancellationToken);
        }

        public string CMS_GetLocationURI(string cmsId, string path, bool? parent = default)
        {
            // parent is a nullable bool, so null, true and false are three distinct inputs, and
            // the wrapper forwards whichever was given.
            return System.Threading.Tasks.Task.Run(async () => await CMS_GetLocationURIAsync(cmsId, path, parent, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> CMS_GetLocationURIAsync(string cmsId, string path, bool? parent = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Pairs go in the order written: for ("c1", "/a", true) the array is ["cmsId", "c1",
            // "path", "/a", "parent", true], three name/value pairs. The answer is read as a
            // string.
            return InfoBrokerApiRequest.SendAsync<string>(_httpClient, "GET", "api/infobroker/CMS/GetLocationURI", new object[] { "cmsId", cmsId, "path", path, "parent", parent }, false, null, cancellationToken);
        }

        public System.Collections.Generic.IDictionary<string, object> CMS_ExportFileToArchive(string cmsId, string sourceFile, string targetLocation, System.Collections.Generic.IDictionary<string, object> attributes)
        {
            // Blocks for the whole export round trip, since the dictionary is only returned once
            // the service has answered.
            return System.Threading.Tasks.Task.Run(async () => await CMS_ExportFileToArchiveAsync(cmsId, sourceFile, targetLocation, attributes, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string, object>> CMS_ExportFileToArchiveAsync(string cmsId, string sourceFile, string targetLocation, System.Collections.Generic.IDictionary<string, object> attributes, System.Threading.CancellationToken cancellationToken = default)
        {
            // The attributes dictionary is the body (flag true), while the three strings form
            // three query pairs. The answer is read into a string-keyed dictionary of objects.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.IDictionary<string, object>>(_httpClient, "POST", "api/infobroker/CMS/ExportFileToArchive", new object[] { "cmsId", cmsId, "sourceFile", sourceFile, "targetLocation", targetLocation }, true, attributes, cancellationToken);
        }

        public System.Collections.Generic.IDictionary<CMSArchiveInfoEnumDTO,object> CMS_GetArchiveInfo(string cmsId, string archiveId)
        {
            // Both arguments are required; there are no optional ones to default.
            return System.Threading.Tasks.Task.Run(async () => await CMS_GetArchiveInfoAsync(cmsId, archiveId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<CMSArchiveInfoEnumDTO,object>> CMS_GetArchiveInfoAsync(string cmsId, string archiveId, System.Threading.CancellationToken cancellationToken = default)
        {
            // A GET with two query pairs and no body. The answer's keys are CMSArchiveInfoEnumDTO
            // values, so each archive property is looked up by that enum.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.IDictionary<CMSArchiveInfoEnumDTO,object>>(_httpClient, "GET", "api/infobroker/CMS/GetArchiveInfo", new object[] { "cmsId", cmsId, "archiveId", archiveId }, false, null, cancellationToken);
        }

        public VeevaArchivingJobInfoDTO CMS_VeevaArchivingPreview(string folderId, string cmsId = default, bool? useZip = default)
        {
            // Only folderId is required; cmsId and useZip default to null and are forwarded as
            // such.
            return System.Threading.Tasks.Task.Run(async () => await CMS_VeevaArchivingPreviewAsync(folderId, cmsId, useZip, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<VeevaArchivingJobInfoDTO> CMS_VeevaArchivingPreviewAsync(string folderId, string cmsId = default, bool? useZip = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Query array ["folderId", folderId, "cmsId", cmsId, "useZip", useZip] with no body.
            // The job-creating call below sends the same three pairs, so a preview and the real
            // run take identical arguments.
            return InfoBrokerApiRequest.SendAsync<VeevaArchivingJobInfoDTO>(_httpClient, "POST", "api/infobroker/CMS/VeevaArchivingPreview", new object[] { "folderId", folderId, "cmsId", cmsId, "useZip", useZip }, false, null, cancellationToken);
        }

        public VeevaArchivingJobInfoDTO CMS_CreateVeevaArchivingJobs(string folderId, string cmsId = default, bool? useZip = default)
        {
            // Blocking form of the job creation; it waits for the service to answer with the job
            // info.
            return System.Threading.Tasks.Task.Run(async () => await CMS_CreateVeevaArchivingJobsAsync(folderId, cmsId, useZip, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<VeevaArchivingJobInfoDTO> CMS_CreateVeevaArchivingJobsAsync(string folderId, string cmsId = default, bool? useZip = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Identical pairs to the preview, differing only in the route, so moving from preview
            // to creation needs no other change to the arguments.
            return InfoBrokerApiRequest.SendAsync<VeevaArchivingJobInfoDTO>(_httpClient, "POST", "api/infobroker/CMS/CreateVeevaArchivingJobs", new object[] { "folderId", folderId, "cmsId", cmsId, "useZip", useZip }, false, null, cancellationToken);
        }

        public VeevaArchivingJobInfoDTO CMS_VeevaArchivingFromPathPreview(string submissionId, string path, string cmsId = default, bool? useZip = default)
        {
            // submissionId and path are required; cmsId and useZip stay optional.
            return System.Threading.Tasks.Task.Run(async () => await CMS_VeevaArchivingFromPathPreviewAsync(submissionId, path, cmsId, useZip, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<VeevaArchivingJobInfoDTO> CMS_VeevaArchivingFromPathPreviewAsync(string submissionId, string path, string cmsId = default, bool? useZip = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // The path-based preview names its source by submissionId plus path, giving four query
            // pairs in that order and no body.
            return InfoBrokerApiRequest.SendAsync<VeevaArchivingJobInfoDTO>(_httpClient, "POST", "api/infobroker/CMS/VeevaArchivingFromPathPreview", new object[] { "submissionId", submissionId, "path", path, "cmsId", cmsId, "useZip", useZip }, false, null, cancellationToken);
        }

        public VeevaArchivingJobInfoDTO CMS_CreateVeevaArchivingJobsFromPath(string submissionId, string path, string cmsId = default, bool? useZip = default, string jobDescription = default)
        {
            // Forwards five arguments, the last three of them optional.
            return System.Threading.Tasks.Task.Run(async () => await CMS_CreateVeevaArchivingJobsFromPathAsync(submissionId, path, cmsId, useZip, jobDescription, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<VeevaArchivingJobInfoDTO> CMS_CreateVeevaArchivingJobsFromPathAsync(string submissionId, string path, string cmsId = default, bool? useZip = default, string jobDescription = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Adds jobDescription as a fifth query pair after the four the path-based preview
            // sends. The answer type matches the other Veeva calls.
            return InfoBrokerApiRequest.SendAsync<VeevaArchivingJobInfoDTO>(_httpClient, "POST", "api/infobroker/CMS/CreateVeevaArchivingJobsFromPath", new object[] { "submissionId", submissionId, "path", path, "cmsId", cmsId, "useZip", useZip, "jobDescription", jobDescription }, false, null, cancellationToken);
        }

        public System.Collections.Generic.ICollection<ConfiguredCMSSystemDTO> Configuration_GetConfiguredCMSSystem()
        {
            // No arguments at all, so the blocking form only waits on a fixed request.
            return System.Threading.Tasks.Task.Run(async () => await Configuration_GetConfiguredCMSSystemAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ConfiguredCMSSystemDTO>> Configuration_GetConfiguredCMSSystemAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // A GET of the bare route with a null query array and no body. The answer is read as a
            // collection of ConfiguredCMSSystemDTO.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.ICollection<ConfiguredCMSSystemDTO>>(_httpClient, "GET", "api/infobroker/Configuration/GetConfiguredCMSSystem", null, false, null, cancellationToken);
        }

        public System.Collections.Generic.ICollection<ConfiguredCMSArchiveLocationDTO> Configuration_GetConfiguredCMSArchiveLocations(SystemTypeEnumDTO? systemType = default)
        {
            // systemType defaults to null when the caller gives none.
            return System.Threading.Tasks.Task.Run(async () => await Configuration_GetConfiguredCMSArchiveLocationsAsync(systemType, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ConfiguredCMSArchiveLocationDTO>> Configuration_GetConfiguredCMSArchiveLocationsAsync(SystemTypeEnumDTO? systemType = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // One query pair holding the nullable enum value; with no argument the pair carries
            // null.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.ICollection<ConfiguredCMSArchiveLocationDTO>>(_httpClient, "GET", "api/infobroker/Configuration/GetConfiguredCMSArchiveLocations", new object[] { "systemType", systemType }, false, null, cancellationToken);
        }

        public FileResponse Content_DownloadFile(string fileName)
        {
            // The blocking form hands back the same FileResponse the async call produces.
            return System.Threading.Tasks.Task.Run(async () => await Content_DownloadFileAsync(fileName, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<FileResponse> Content_DownloadFileAsync(string fileName, System.Threading.CancellationToken cancellationToken = default)
        {
            // Uses SendFileAsync instead of SendAsync<T>, so the answer is returned as a
            // FileResponse rather than read as JSON. fileName is the only query pair.
            return InfoBrokerApiRequest.SendFileAsync(_httpClient, "GET", "api/infobroker/Content/DownloadFile", new object[] { "fileName", fileName }, false, null, cancellationToken);
        }

        public bool Content_DeleteFileFromTemp(string destinationFile)
        {
            return System.Threading.Tasks.Task.Run(async () => await Content_DeleteFileFromTempAsync(destinationFile, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Content_DeleteFileFromTempAsync(string destinationFile, System.Threading.CancellationToken cancellationToken = default)
        {
            // Although it removes a file, the operation is a POST. destinationFile is its only
            // query pair and no body is sent.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/Content/DeleteFileFromTemp", new object[] { "destinationFile", destinationFile }, false, null, cancellationToken);
        }

        public bool Content_UploadFile(FileLocationTypeEnumDTO fileLocation, string destinationFile, bool? unzip = default, FileParameter file = default)
        {
            // Everything but fileLocation and destinationFile is optional, so a call may pass no
            // file at all.
            return System.Threading.Tasks.Task.Run(async () => await Content_UploadFileAsync(fileLocation, destinationFile, unzip, file, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Content_UploadFileAsync(FileLocationTypeEnumDTO fileLocation, string destinationFile, bool? unzip = default, FileParameter file = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // The FileParameter is both the body and the source of the fileName query value, read
            // through file?.FileName. With the default null file, the fileName pair holds null,
            // the flag stays true and the body argument is null.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/Content/UploadFile", new object[] { "fileLocation", fileLocation, "destinationFile", destinationFile, "unzip", unzip, "fileName", file?.FileName }, true, file, cancellationToken);
        }

        public bool Content_CanUploadTo(FileLocationTypeEnumDTO fileLocation)
        {
            return System.Threading.Tasks.Task.Run(async () => await Content_CanUploadToAsync(fileLocation, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Content_CanUploadToAsync(FileLocationTypeEnumDTO fileLocation, System.Threading.CancellationToken cancellationToken = default)
        {
            // A GET with the location enum as its one query pair; it takes the same
            // FileLocationTypeEnumDTO as the upload.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "GET", "api/infobroker/Content/CanUploadTo", new object[] { "fileLocation", fileLocation }, false, null, cancellationToken);
        }

        public CMSDocumentDTO Document_GetCMSDocument(CMSDragDropInfoDTO dragDropInfo, RenditionSelectionDTO? renditionSelection = default)
        {
            // renditionSelection is optional and forwarded as given, null included.
            return System.Threading.Tasks.Task.Run(async () => await Document_GetCMSDocumentAsync(dragDropInfo, renditionSelection, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<CMSDocumentDTO> Document_GetCMSDocumentAsync(CMSDragDropInfoDTO dragDropInfo, RenditionSelectionDTO? renditionSelection = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // The drag-and-drop info is the body, and the nullable rendition enum is the only
            // query pair.
            return InfoBrokerApiRequest.SendAsync<CMSDocumentDTO>(_httpClient, "POST", "api/infobroker/Document/GetCMSDocument", new object[] { "renditionSelection", renditionSelection }, true, dragDropInfo, cancellationToken);
        }

        public CMSDocumentDTO Document_GetCMSDocumentByKeys(string cmsId, System.Collections.Generic.IDictionary<GetCMSDocumentKeyEnumDTO, string> cmsKeys, bool? getPDF = default)
        {
            // cmsId and cmsKeys are required; getPDF is optional.
            return System.Threading.Tasks.Task.Run(async () => await Document_GetCMSDocumentByKeysAsync(cmsId, cmsKeys, getPDF, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<CMSDocumentDTO> Document_GetCMSDocumentByKeysAsync(string cmsId, System.Collections.Generic.IDictionary<GetCMSDocumentKeyEnumDTO, string> cmsKeys, bool? getPDF = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // The key dictionary is typed by GetCMSDocumentKeyEnumDTO and sent as the body. cmsId
            // comes before getPDF in the query array.
            return InfoBrokerApiRequest.SendAsync<CMSDocumentDTO>(_httpClient, "POST", "api/infobroker/Document/GetCMSDocumentByKeys", new object[] { "cmsId", cmsId, "getPDF", getPDF }, true, cmsKeys, cancellationToken);
        }

        public string Document_GetDocumentContentPath(string objectId, bool? processXml = default)
        {
            return System.Threading.Tasks.Task.Run(async () => await Document_GetDocumentContentPathAsync(objectId, processXml, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> Document_GetDocumentContentPathAsync(string objectId, bool? processXml = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // A GET with objectId and the optional processXml flag as query pairs; the answer is a
            // single path string.
            return InfoBrokerApiRequest.SendAsync<string>(_httpClient, "GET", "api/infobroker/Document/GetDocumentContentPath", new object[] { "objectId", objectId, "processXml", processXml }, false, null, cancellationToken);
        }

        public string Document_GetDocumentContentPathByReferencedFile(string referencedFile, string cmsId = default, bool? directAccess = default, string existingFileHint = default)
        {
            // Only referencedFile is required; the other three default to null.
            return System.Threading.Tasks.Task.Run(async () => await Document_GetDocumentContentPathByReferencedFileAsync(referencedFile, cmsId, directAccess, existingFileHint, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> Document_GetDocumentContentPathByReferencedFileAsync(string referencedFile, string cmsId = default, bool? directAccess = default, string existingFileHint = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Four query pairs in signature order. existingFileHint is last and, like cmsId and
            // directAccess, is passed as null when omitted.
            return InfoBrokerApiRequest.SendAsync<string>(_httpClient, "GET", "api/infobroker/Document/GetDocumentContentPathByReferencedFile", new object[] { "referencedFile", referencedFile, "cmsId", cmsId, "directAccess", directAccess, "existingFileHint", existingFileHint }, false, null, cancellationToken);
        }

        public System.Collections.Generic.ICollection<CMSDocumentDTO> Document_GetLatestVersion(string objectId, bool? latestVersionNumberOnly = default)
        {
            return System.Threading.Tasks.Task.Run(async () => await Document_GetLatestVersionAsync(objectId, latestVersionNumberOnly, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<CMSDocumentDTO>> Document_GetLatestVersionAsync(string objectId, bool? latestVersionNumberOnly = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Whatever latestVersionNumberOnly is set to, the answer type is a collection of
            // CMSDocumentDTO.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.ICollection<CMSDocumentDTO>>(_httpClient, "GET", "api/infobroker/Document/GetLatestVersion", new object[] { "objectId", objectId, "latestVersionNumberOnly", latestVersionNumberOnly }, false, null, cancellationToken);
        }

        public System.Collections.Generic.ICollection<CMSRenditionInfoDTO> Document_GetAvailableRenditions(CMSDragDropInfoDTO dragDropInfo)
        {
            // Blocks until the rendition list has been read.
            return System.Threading.Tasks.Task.Run(async () => await Document_GetAvailableRenditionsAsync(dragDropInfo, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<CMSRenditionInfoDTO>> Document_GetAvailableRenditionsAsync(CMSDragDropInfoDTO dragDropInfo, System.Threading.CancellationToken cancellationToken = default)
        {
            // No query array: the drag-and-drop info alone is the body, and the answer is a
            // collection of rendition infos.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.ICollection<CMSRenditionInfoDTO>>(_httpClient, "POST", "api/infobroker/Document/GetAvailableRenditions", null, true, dragDropInfo, cancellationToken);
        }

        public System.Collections.Generic.ICollection<CMSDocumentDTO> Document_GetChildDocuments(GetChildDocumentsRequestDTO getChildDocuments)
        {
            return System.Threading.Tasks.Task.Run(async () => await Document_GetChildDocumentsAsync(getChildDocuments, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<CMSDocumentDTO>> Document_GetChildDocumentsAsync(GetChildDocumentsRequestDTO getChildDocuments, System.Threading.CancellationToken cancellationToken = default)
        {
            // The request DTO carries all inputs as the body, so the query array is null.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.ICollection<CMSDocumentDTO>>(_httpClient, "POST", "api/infobroker/Document/GetChildDocuments", null, true, getChildDocuments, cancellationToken);
        }

        public System.Collections.Generic.IDictionary<string,System.Collections.Generic.ICollection<string>> Document_GetObjectsAtRelativeLocations(string objectId, System.Collections.Generic.IEnumerable<string> relativePaths)
        {
            return System.Threading.Tasks.Task.Run(async () => await Document_GetObjectsAtRelativeLocationsAsync(objectId, relativePaths, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<string,System.Collections.Generic.ICollection<string>>> Document_GetObjectsAtRelativeLocationsAsync(string objectId, System.Collections.Generic.IEnumerable<string> relativePaths, System.Threading.CancellationToken cancellationToken = default)
        {
            // The only call in this class that takes both a query pair and an enumerable body.
            // objectId goes in the query and the relative paths as JSON. The answer maps each
            // string key to a collection of strings.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.IDictionary<string,System.Collections.Generic.ICollection<string>>>(_httpClient, "POST", "api/infobroker/Document/GetObjectsAtRelativeLocations", new object[] { "objectId", objectId }, true, relativePaths, cancellationToken);
        }

        public bool Document_HasContentAccess(string objectId)
        {
            // Blocks until the service says whether the content is accessible.
            return System.Threading.Tasks.Task.Run(async () => await Document_HasContentAccessAsync(objectId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Document_HasContentAccessAsync(string objectId, System.Threading.CancellationToken cancellationToken = default)
        {
            // A GET with objectId as the single query pair. EnsureLoggedIn,
            // UpdateContentProperties and UpdateAttributes send the same single pair, but by POST.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "GET", "api/infobroker/Document/HasContentAccess", new object[] { "objectId", objectId }, false, null, cancellationToken);
        }

        public bool Document_EnsureLoggedIn(string objectId)
        {
            return System.Threading.Tasks.Task.Run(async () => await Document_EnsureLoggedInAsync(objectId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Document_EnsureLoggedInAsync(string objectId, System.Threading.CancellationToken cancellationToken = default)
        {
            // A POST with objectId in the query and no body; the bool answer is returned as read.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/Document/EnsureLoggedIn", new object[] { "objectId", objectId }, false, null, cancellationToken);
        }

        public bool Document_UpdateContentProperties(string objectId)
        {
            return System.Threading.Tasks.Task.Run(async () => await Document_UpdateContentPropertiesAsync(objectId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Document_UpdateContentPropertiesAsync(string objectId, System.Threading.CancellationToken cancellationToken = default)
        {
            // Same request shape as EnsureLoggedIn, differing only in the route.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/Document/UpdateContentProperties", new object[] { "objectId", objectId }, false, null, cancellationToken);
        }

        public bool Document_UpdateAttributes(string objectId)
        {
            return System.Threading.Tasks.Task.Run(async () => await Document_UpdateAttributesAsync(objectId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Document_UpdateAttributesAsync(string objectId, System.Threading.CancellationToken cancellationToken = default)
        {
            // Same shape again: one objectId pair, no body, bool answer.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/Document/UpdateAttributes", new object[] { "objectId", objectId }, false, null, cancellationToken);
        }

        public bool Document_CreateAuditTrailEvent36(string objectId, AuditTrailInfoRequestDTO auditData)
        {
            // Both arguments are required.
            return System.Threading.Tasks.Task.Run(async () => await Document_CreateAuditTrailEvent36Async(objectId, auditData, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Document_CreateAuditTrailEvent36Async(string objectId, AuditTrailInfoRequestDTO auditData, System.Threading.CancellationToken cancellationToken = default)
        {
            // objectId stays in the query while the audit data is the body, so the flag is true.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/Document/CreateAuditTrailEvent36", new object[] { "objectId", objectId }, true, auditData, cancellationToken);
        }

        public string Document_CopyDocumentContents(string sourceObjectId, string destinationObjectId)
        {
            return System.Threading.Tasks.Task.Run(async () => await Document_CopyDocumentContentsAsync(sourceObjectId, destinationObjectId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> Document_CopyDocumentContentsAsync(string sourceObjectId, string destinationObjectId, System.Threading.CancellationToken cancellationToken = default)
        {
            // Two query pairs, source before destination, and no body. Unlike most POSTs here, the
            // answer is a string.
            return InfoBrokerApiRequest.SendAsync<string>(_httpClient, "POST", "api/infobroker/Document/CopyDocumentContents", new object[] { "sourceObjectId", sourceObjectId, "destinationObjectId", destinationObjectId }, false, null, cancellationToken);
        }

        public bool Document_ExportObjectToCMS(string cmsId, string objectId)
        {
            return System.Threading.Tasks.Task.Run(async () => await Document_ExportObjectToCMSAsync(cmsId, objectId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Document_ExportObjectToCMSAsync(string cmsId, string objectId, System.Threading.CancellationToken cancellationToken = default)
        {
            // cmsId precedes objectId in the query array; no body is sent.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/Document/ExportObjectToCMS", new object[] { "cmsId", cmsId, "objectId", objectId }, false, null, cancellationToken);
        }

        public bool Document_Ping()
        {
            return System.Threading.Tasks.Task.Run(async () => await Document_PingAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> Document_PingAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // A GET with no query and no body; the answer is read as a bool.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "GET", "api/infobroker/Document/Ping", null, false, null, cancellationToken);
        }

        /// <summary>
        /// Marked Obsolete, so callers are warned at each use; the request it sends is built like
        /// the others.
        /// </summary>
        [System.Obsolete]
        public bool DocuRender_CreatePDFRendition(string objectId, string template, string renditionIdentifier = default, bool? replaceExistingPDF = default, int? jobOwner = default)
        {
            // Forwards all five arguments; the last three may be null.
            return System.Threading.Tasks.Task.Run(async () => await DocuRender_CreatePDFRenditionAsync(objectId, template, renditionIdentifier, replaceExistingPDF, jobOwner, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        [System.Obsolete]
        public System.Threading.Tasks.Task<bool> DocuRender_CreatePDFRenditionAsync(string objectId, string template, string renditionIdentifier = default, bool? replaceExistingPDF = default, int? jobOwner = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Five query pairs and no body. jobOwner is a nullable int, unlike the string userId
            // of RegisterPDFRendition.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/DocuRender/CreatePDFRendition", new object[] { "objectId", objectId, "template", template, "renditionIdentifier", renditionIdentifier, "replaceExistingPDF", replaceExistingPDF, "jobOwner", jobOwner }, false, null, cancellationToken);
        }

        public string DocuRender_RegisterPDFRendition(string sourceObjectId, string renditionFile, string userId, string renditionIdentifier = default, bool? replaceExistingPDF = default)
        {
            return System.Threading.Tasks.Task.Run(async () => await DocuRender_RegisterPDFRenditionAsync(sourceObjectId, renditionFile, userId, renditionIdentifier, replaceExistingPDF, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> DocuRender_RegisterPDFRenditionAsync(string sourceObjectId, string renditionFile, string userId, string renditionIdentifier = default, bool? replaceExistingPDF = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Five query pairs with the three required ones first, and no body; the answer is read
            // as a string.
            return InfoBrokerApiRequest.SendAsync<string>(_httpClient, "POST", "api/infobroker/DocuRender/RegisterPDFRendition", new object[] { "sourceObjectId", sourceObjectId, "renditionFile", renditionFile, "userId", userId, "renditionIdentifier", renditionIdentifier, "replaceExistingPDF", replaceExistingPDF }, false, null, cancellationToken);
        }

        public System.Collections.Generic.IDictionary<ObjectLevelsEnumDTO,string> Registration_RegisterCMSDocument(CMSDocumentDTO document, bool? getContent = default)
        {
            // getContent is optional and forwarded as given.
            return System.Threading.Tasks.Task.Run(async () => await Registration_RegisterCMSDocumentAsync(document, getContent, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IDictionary<ObjectLevelsEnumDTO,string>> Registration_RegisterCMSDocumentAsync(CMSDocumentDTO document, bool? getContent = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // The document DTO is the body and getContent the only query pair. The answer is keyed
            // by ObjectLevelsEnumDTO values.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.IDictionary<ObjectLevelsEnumDTO,string>>(_httpClient, "POST", "api/infobroker/Registration/RegisterCMSDocument", new object[] { "getContent", getContent }, true, document, cancellationToken);
        }

        public string Registration_RegisterNewRendition(string sourceObjectId, string renditionFile, string userId, string renditionIdentifier = default, int? lockOption = default)
        {
            return System.Threading.Tasks.Task.Run(async () => await Registration_RegisterNewRenditionAsync(sourceObjectId, renditionFile, userId, renditionIdentifier, lockOption, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> Registration_RegisterNewRenditionAsync(string sourceObjectId, string renditionFile, string userId, string renditionIdentifier = default, int? lockOption = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // The same first four pairs as RegisterPDFRendition, with lockOption, a nullable int,
            // in place of replaceExistingPDF.
            return InfoBrokerApiRequest.SendAsync<string>(_httpClient, "POST", "api/infobroker/Registration/RegisterNewRendition", new object[] { "sourceObjectId", sourceObjectId, "renditionFile", renditionFile, "userId", userId, "renditionIdentifier", renditionIdentifier, "lockOption", lockOption }, false, null, cancellationToken);
        }

        public System.Collections.Generic.ICollection<CMSDragDropInfoDTO> Registration_GetDragDropInfo(System.Collections.Generic.IDictionary<string,string> registrationData)
        {
            return System.Threading.Tasks.Task.Run(async () => await Registration_GetDragDropInfoAsync(registrationData, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<CMSDragDropInfoDTO>> Registration_GetDragDropInfoAsync(System.Collections.Generic.IDictionary<string,string> registrationData, System.Threading.CancellationToken cancellationToken = default)
        {
            // The registration data dictionary is the whole input, sent as the body with a null
            // query array.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.ICollection<CMSDragDropInfoDTO>>(_httpClient, "POST", "api/infobroker/Registration/GetDragDropInfo", null, true, registrationData, cancellationToken);
        }

        public APIDropPasteValidationInfoDTO Registration_Validate(System.Collections.Generic.IDictionary<string,string> registrationData, bool? checkContainersPresent = default)
        {
            return System.Threading.Tasks.Task.Run(async () => await Registration_ValidateAsync(registrationData, checkContainersPresent, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<APIDropPasteValidationInfoDTO> Registration_ValidateAsync(System.Collections.Generic.IDictionary<string,string> registrationData, bool? checkContainersPresent = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // The same kind of registration dictionary as GetDragDropInfo is the body, with
            // checkContainersPresent as the only query pair.
            return InfoBrokerApiRequest.SendAsync<APIDropPasteValidationInfoDTO>(_httpClient, "POST", "api/infobroker/Registration/Validate", new object[] { "checkContainersPresent", checkContainersPresent }, true, registrationData, cancellationToken);
        }

        public APIRegistrationPreviewInfoDTO Registration_Preview(System.Collections.Generic.IDictionary<string,string> registrationData, bool? includeNumberDocuments = default, bool? includeAvailableRenditions = default)
        {
            return System.Threading.Tasks.Task.Run(async () => await Registration_PreviewAsync(registrationData, includeNumberDocuments, includeAvailableRenditions, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<APIRegistrationPreviewInfoDTO> Registration_PreviewAsync(System.Collections.Generic.IDictionary<string,string> registrationData, bool? includeNumberDocuments = default, bool? includeAvailableRenditions = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // The registration dictionary is the body again. The two optional flags form two query
            // pairs, includeNumberDocuments first.
            return InfoBrokerApiRequest.SendAsync<APIRegistrationPreviewInfoDTO>(_httpClient, "POST", "api/infobroker/Registration/Preview", new object[] { "includeNumberDocuments", includeNumberDocuments, "includeAvailableRenditions", includeAvailableRenditions }, true, registrationData, cancellationToken);
        }

        public System.Collections.Generic.ICollection<APIRegistrationInfoDTO> Registration_Execute(System.Collections.Generic.IDictionary<string,string> registrationData, RenditionSelectionDTO? renditionToUse = default, string selectedRendition = default, bool? getContent = default)
        {
            // The last three arguments are optional; only the registration data is required.
            return System.Threading.Tasks.Task.Run(async () => await Registration_ExecuteAsync(registrationData, renditionToUse, selectedRendition, getContent, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<APIRegistrationInfoDTO>> Registration_ExecuteAsync(System.Collections.Generic.IDictionary<string,string> registrationData, RenditionSelectionDTO? renditionToUse = default, string selectedRendition = default, bool? getContent = default, System.Threading.CancellationToken cancellationToken = default)
        {
            // Three query pairs (the nullable rendition enum, the selected rendition name and
            // getContent), then the registration dictionary as the body. Validate, Preview and
            // Execute all take the same dictionary type.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.ICollection<APIRegistrationInfoDTO>>(_httpClient, "POST", "api/infobroker/Registration/Execute", new object[] { "renditionToUse", renditionToUse, "selectedRendition", selectedRendition, "getContent", getContent }, true, registrationData, cancellationToken);
        }

        public bool StorageService_CommitTusUpload(string locationId, string path, string uploadId)
        {
            // All three arguments are required.
            return System.Threading.Tasks.Task.Run(async () => await StorageService_CommitTusUploadAsync(locationId, path, uploadId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> StorageService_CommitTusUploadAsync(string locationId, string path, string uploadId, System.Threading.CancellationToken cancellationToken = default)
        {
            // Three query pairs (locationId, path, uploadId) and no body.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/StorageService/CommitTusUpload", new object[] { "locationId", locationId, "path", path, "uploadId", uploadId }, false, null, cancellationToken);
        }

        public bool StorageService_ExtractTusUpload(string locationId, string path)
        {
            return System.Threading.Tasks.Task.Run(async () => await StorageService_ExtractTusUploadAsync(locationId, path, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> StorageService_ExtractTusUploadAsync(string locationId, string path, System.Threading.CancellationToken cancellationToken = default)
        {
            // Like CommitTusUpload without uploadId: two query pairs and no body.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/StorageService/ExtractTusUpload", new object[] { "locationId", locationId, "path", path }, false, null, cancellationToken);
        }

        public bool StorageService_DeleteTusUpload(string locationId, string path)
        {
            return System.Threading.Tasks.Task.Run(async () => await StorageService_DeleteTusUploadAsync(locationId, path, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> StorageService_DeleteTusUploadAsync(string locationId, string path, System.Threading.CancellationToken cancellationToken = default)
        {
            // The same two pairs as ExtractTusUpload; only the route differs.
            return InfoBrokerApiRequest.SendAsync<bool>(_httpClient, "POST", "api/infobroker/StorageService/DeleteTusUpload", new object[] { "locationId", locationId, "path", path }, false, null, cancellationToken);
        }

        public System.Collections.Generic.ICollection<ValidationLogEntryDTO> Validation_Service()
        {
            return System.Threading.Tasks.Task.Run(async () => await Validation_ServiceAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ValidationLogEntryDTO>> Validation_ServiceAsync(System.Threading.CancellationToken cancellationToken = default)
        {
            // A GET of the bare route; the answer is a collection of validation log entries.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.ICollection<ValidationLogEntryDTO>>(_httpClient, "GET", "api/infobroker/Validation/Service", null, false, null, cancellationToken);
        }

        public System.Collections.Generic.ICollection<ValidationLogEntryDTO> Validation_CMSAccess(ConfiguredCMSSystemDTO cmsSystem)
        {
            return System.Threading.Tasks.Task.Run(async () => await Validation_CMSAccessAsync(cmsSystem, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.ICollection<ValidationLogEntryDTO>> Validation_CMSAccessAsync(ConfiguredCMSSystemDTO cmsSystem, System.Threading.CancellationToken cancellationToken = default)
        {
            // The CMS system settings are the body, with no query array. The answer uses the same
            // log entry type as Validation_Service.
            return InfoBrokerApiRequest.SendAsync<System.Collections.Generic.ICollection<ValidationLogEntryDTO>>(_httpClient, "POST", "api/infobroker/Validation/CMSAccess", null, true, cmsSystem, cancellationToken);
        }
    }
}

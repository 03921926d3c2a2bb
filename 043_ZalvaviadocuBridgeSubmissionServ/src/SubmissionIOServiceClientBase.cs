/*
 * Exposes the submission I/O and submission admin HTTP endpoints as typed methods, each turned
 * into a single call to the shared ApiRequest helper. Every operation comes in three overloads:
 * the async one without a token forwards to the async one with a token, which builds the request;
 * the synchronous one runs that same overload on the thread pool and blocks. The token-taking
 * overload passes ApiRequest the HttpClient, the verb, the relative route, the query values and,
 * when there is one, the JSON body. Each class holds only the HttpClient handed to its
 * constructor, shared by all its calls, so the calls can be made in any order and none depends on
 * another.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
    using System = global::System;

    /// <summary>
    /// Implements ISubmissionIOServiceClientBase over the caller's HttpClient (its BaseAddress, default headers
    /// and lifetime apply). Routes, relative to the BaseAddress (query: scalar arguments; body: JSON;
    /// answer: JSON of the result, "file" = raw bytes, void = 200/204 with no body):
    /// <code>
    /// GET  api/submissionio/GetPools  query: type  body: -  answer: IEnumerable{PoolDTO}
    /// GET  api/submissionio/GetFolders  query: type, poolName, relativePath, filterPattern  body: -  answer: IEnumerable{string}
    /// GET  api/submissionio/GetFiles  query: type, poolName, relativePath, filterPattern  body: -  answer: IEnumerable{string}
    /// POST api/submissionio/GetImportLocations  query: -  body: GetImportLocationsRequestDTO  answer: IEnumerable{LocationDTO}
    /// GET  api/submissionio/GetImportLocationInfo  query: poolName, relativePath, calculateMd5  body: -  answer: IEnumerable{IndexFileDTO}
    /// GET  api/submissionio/GetImportDebugPackage  query: poolName, relativePath  body: -  answer: file
    /// POST api/submissionio/GetSubmissionImportPreview  query: poolName  body: IEnumerable{string}  answer: IEnumerable{SubmissionImportPreviewDTO}
    /// POST api/submissionio/ImportSubmissions  query: poolName, containerId  body: IEnumerable{ImportSubmissionDTO}  answer: string
    /// POST api/submissionio/Publish  query: -  body: PublishRequestDTO  answer: string
    /// POST api/submissionio/IsPublishingLicensed  query: folderId, format, mode  body: IEnumerable{string}  answer: PublishingLicenseResultDTO
    /// GET  api/submissionio/GetExchangePackageNames  query: poolName, validOnly  body: -  answer: IEnumerable{string}
    /// POST api/submissionio/GetExchangeExportPreview  query: -  body: IEnumerable{string}  answer: IEnumerable{ExchangeApplicationInfoDTO}
    /// GET  api/submissionio/GetExchangeImportPreview  query: poolName, packageName  body: -  answer: IEnumerable{ExchangeApplicationInfoDTO}
    /// POST api/submissionio/ExchangeExport  query: poolName, packageName, recursive  body: IEnumerable{string}  answer: string
    /// POST api/submissionio/ExchangeImport  query: poolName, packageName  body: -  answer: string
    /// </code>
    /// </summary>
    public partial class SubmissionIOServiceClientBase : ISubmissionIOServiceClientBase
    {
        /// <summary>
        /// The only state of the class; it is set once in the constructor and reused for every
        /// request of this instance, whether sync or async.
        /// </summary>
        private readonly System.Net.Http.HttpClient _httpClient;

        /// <summary>
        /// The constructor stores the client exactly as given and does not check it for null, so a
        /// null argument is accepted here and only matters once a request is sent.
        /// </summary>
        public SubmissionIOServiceClientBase(System.Net.Http.HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto? type)
        {
            // Forwards with CancellationToken.None, so a call started through this overload cannot
            // be cancelled by the caller; use the overload that takes a token when cancellation
            // matters.
            return GetPoolsAsync(type, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<PoolDTO> GetPools(PoolTypeDto? type)
        {
            // Task.Run starts the async call on a thread-pool thread that has no
            // SynchronizationContext, so its continuations never wait for the caller's blocked
            // thread; this avoids the usual deadlock of blocking on async code from a UI or
            // classic ASP.NET thread. GetAwaiter().GetResult() rethrows the first exception itself
            // rather than an AggregateException. The calling thread stays blocked for the whole
            // round trip.
            return System.Threading.Tasks.Task.Run(async () => await GetPoolsAsync(type, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto? type, System.Threading.CancellationToken cancellationToken)
        {
            // The query array alternates name and value, so { "type", type } is one pair; false
            // together with a null body means the GET carries no request body. The generic
            // argument sets the type the JSON answer is read into.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<PoolDTO>>(_httpClient, "GET", "api/submissionio/GetPools", new object[] { "type", type }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetFoldersAsync(PoolTypeDto? type, string poolName, string relativePath, string filterPattern)
        {
            return GetFoldersAsync(type, poolName, relativePath, filterPattern, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<string> GetFolders(PoolTypeDto? type, string poolName, string relativePath, string filterPattern)
        {
            // Same blocking pattern as GetPools: the thread-pool hop avoids a context deadlock,
            // and CancellationToken.None means the blocked caller cannot cancel.
            return System.Threading.Tasks.Task.Run(async () => await GetFoldersAsync(type, poolName, relativePath, filterPattern, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetFoldersAsync(PoolTypeDto? type, string poolName, string relativePath, string filterPattern, System.Threading.CancellationToken cancellationToken)
        {
            // Sends four name/value pairs in this order. This method neither checks nor replaces a
            // null type or a null string; how such values are put into the query is left to
            // ApiRequest.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<string>>(_httpClient, "GET", "api/submissionio/GetFolders", new object[] { "type", type, "poolName", poolName, "relativePath", relativePath, "filterPattern", filterPattern }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetFilesAsync(PoolTypeDto? type, string poolName, string relativePath, string filterPattern)
        {
            return GetFilesAsync(type, poolName, relativePath, filterPattern, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<string> GetFiles(PoolTypeDto? type, string poolName, string relativePath, string filterPattern)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetFilesAsync(type, poolName, relativePath, filterPattern, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetFilesAsync(PoolTypeDto? type, string poolName, string relativePath, string filterPattern, System.Threading.CancellationToken cancellationToken)
        {
            // Builds the same four pairs as GetFoldersAsync and differs only in the route segment,
            // so the two stay parallel if a query name changes on the server.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<string>>(_httpClient, "GET", "api/submissionio/GetFiles", new object[] { "type", type, "poolName", poolName, "relativePath", relativePath, "filterPattern", filterPattern }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<LocationDTO>> GetImportLocationsAsync(GetImportLocationsRequestDTO request)
        {
            return GetImportLocationsAsync(request, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<LocationDTO> GetImportLocations(GetImportLocationsRequestDTO request)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetImportLocationsAsync(request, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<LocationDTO>> GetImportLocationsAsync(GetImportLocationsRequestDTO request, System.Threading.CancellationToken cancellationToken)
        {
            // Here the query array is null and the body flag is true, so every input travels
            // inside the GetImportLocationsRequestDTO sent as the JSON body of the POST.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<LocationDTO>>(_httpClient, "POST", "api/submissionio/GetImportLocations", null, true, request, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool? calculateMd5)
        {
            return GetImportLocationInfoAsync(poolName, relativePath, calculateMd5, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<IndexFileDTO> GetImportLocationInfo(string poolName, string relativePath, bool? calculateMd5)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetImportLocationInfoAsync(poolName, relativePath, calculateMd5, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool? calculateMd5, System.Threading.CancellationToken cancellationToken)
        {
            // calculateMd5 is a nullable bool and is passed on as given, with no default chosen
            // here; poolName and relativePath go in the same query string.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<IndexFileDTO>>(_httpClient, "GET", "api/submissionio/GetImportLocationInfo", new object[] { "poolName", poolName, "relativePath", relativePath, "calculateMd5", calculateMd5 }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<FileResponse> GetImportDebugPackageAsync(string poolName, string relativePath)
        {
            return GetImportDebugPackageAsync(poolName, relativePath, System.Threading.CancellationToken.None);
        }

        public FileResponse GetImportDebugPackage(string poolName, string relativePath)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetImportDebugPackageAsync(poolName, relativePath, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<FileResponse> GetImportDebugPackageAsync(string poolName, string relativePath, System.Threading.CancellationToken cancellationToken)
        {
            // Uses SendFileAsync instead of SendAsync<T>, so the answer comes back as a
            // FileResponse holding the raw bytes and is not read as JSON. FileResponse is the
            // global alias for the Explorer client's type.
            return ApiRequest.SendFileAsync(_httpClient, "GET", "api/submissionio/GetImportDebugPackage", new object[] { "poolName", poolName, "relativePath", relativePath }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, System.Collections.Generic.IEnumerable<string> indexFiles)
        {
            return GetSubmissionImportPreviewAsync(poolName, indexFiles, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<SubmissionImportPreviewDTO> GetSubmissionImportPreview(string poolName, System.Collections.Generic.IEnumerable<string> indexFiles)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetSubmissionImportPreviewAsync(poolName, indexFiles, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, System.Collections.Generic.IEnumerable<string> indexFiles, System.Threading.CancellationToken cancellationToken)
        {
            // Splits its inputs across both channels: poolName goes in the query string, while the
            // list of index file names is serialized as the JSON body.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<SubmissionImportPreviewDTO>>(_httpClient, "POST", "api/submissionio/GetSubmissionImportPreview", new object[] { "poolName", poolName }, true, indexFiles, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> ImportSubmissionsAsync(string poolName, string containerId, System.Collections.Generic.IEnumerable<ImportSubmissionDTO> submissions)
        {
            return ImportSubmissionsAsync(poolName, containerId, submissions, System.Threading.CancellationToken.None);
        }

        public string ImportSubmissions(string poolName, string containerId, System.Collections.Generic.IEnumerable<ImportSubmissionDTO> submissions)
        {
            return System.Threading.Tasks.Task.Run(async () => await ImportSubmissionsAsync(poolName, containerId, submissions, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> ImportSubmissionsAsync(string poolName, string containerId, System.Collections.Generic.IEnumerable<ImportSubmissionDTO> submissions, System.Threading.CancellationToken cancellationToken)
        {
            // poolName and containerId are query pairs and the submissions collection is the body;
            // the answer is read as a single string.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submissionio/ImportSubmissions", new object[] { "poolName", poolName, "containerId", containerId }, true, submissions, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> PublishAsync(PublishRequestDTO request)
        {
            return PublishAsync(request, System.Threading.CancellationToken.None);
        }

        public string Publish(PublishRequestDTO request)
        {
            return System.Threading.Tasks.Task.Run(async () => await PublishAsync(request, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> PublishAsync(PublishRequestDTO request, System.Threading.CancellationToken cancellationToken)
        {
            // Like GetImportLocations, this sends no query values; the whole PublishRequestDTO is
            // the body and the answer is read as a string.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submissionio/Publish", null, true, request, cancellationToken);
        }

        public System.Threading.Tasks.Task<PublishingLicenseResultDTO> IsPublishingLicensedAsync(string folderId, string format, PublisherModeDTO? mode, System.Collections.Generic.IEnumerable<string> regionals)
        {
            return IsPublishingLicensedAsync(folderId, format, mode, regionals, System.Threading.CancellationToken.None);
        }

        public PublishingLicenseResultDTO IsPublishingLicensed(string folderId, string format, PublisherModeDTO? mode, System.Collections.Generic.IEnumerable<string> regionals)
        {
            return System.Threading.Tasks.Task.Run(async () => await IsPublishingLicensedAsync(folderId, format, mode, regionals, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<PublishingLicenseResultDTO> IsPublishingLicensedAsync(string folderId, string format, PublisherModeDTO? mode, System.Collections.Generic.IEnumerable<string> regionals, System.Threading.CancellationToken cancellationToken)
        {
            // folderId, format and the nullable mode go in the query string, while the regionals
            // list is the body. The answer is read into a PublishingLicenseResultDTO.
            return ApiRequest.SendAsync<PublishingLicenseResultDTO>(_httpClient, "POST", "api/submissionio/IsPublishingLicensed", new object[] { "folderId", folderId, "format", format, "mode", mode }, true, regionals, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool? validOnly)
        {
            return GetExchangePackageNamesAsync(poolName, validOnly, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<string> GetExchangePackageNames(string poolName, bool? validOnly)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetExchangePackageNamesAsync(poolName, validOnly, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool? validOnly, System.Threading.CancellationToken cancellationToken)
        {
            // A plain GET with two query pairs; validOnly is a nullable bool forwarded unchanged.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<string>>(_httpClient, "GET", "api/submissionio/GetExchangePackageNames", new object[] { "poolName", poolName, "validOnly", validOnly }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(System.Collections.Generic.IEnumerable<string> folderIds)
        {
            return GetExchangeExportPreviewAsync(folderIds, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO> GetExchangeExportPreview(System.Collections.Generic.IEnumerable<string> folderIds)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetExchangeExportPreviewAsync(folderIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(System.Collections.Generic.IEnumerable<string> folderIds, System.Threading.CancellationToken cancellationToken)
        {
            // Sends only a body, the folder ID list, with a null query array; a POST is used here
            // because GET requests in this class never carry a body.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>>(_httpClient, "POST", "api/submissionio/GetExchangeExportPreview", null, true, folderIds, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName)
        {
            return GetExchangeImportPreviewAsync(poolName, packageName, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO> GetExchangeImportPreview(string poolName, string packageName)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetExchangeImportPreviewAsync(poolName, packageName, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName, System.Threading.CancellationToken cancellationToken)
        {
            // The GET counterpart to the export preview: it names a pool and a package by query
            // values instead of sending folder IDs.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<ExchangeApplicationInfoDTO>>(_httpClient, "GET", "api/submissionio/GetExchangeImportPreview", new object[] { "poolName", poolName, "packageName", packageName }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> ExchangeExportAsync(string poolName, string packageName, bool? recursive, System.Collections.Generic.IEnumerable<string> folderIds)
        {
            return ExchangeExportAsync(poolName, packageName, recursive, folderIds, System.Threading.CancellationToken.None);
        }

        public string ExchangeExport(string poolName, string packageName, bool? recursive, System.Collections.Generic.IEnumerable<string> folderIds)
        {
            return System.Threading.Tasks.Task.Run(async () => await ExchangeExportAsync(poolName, packageName, recursive, folderIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> ExchangeExportAsync(string poolName, string packageName, bool? recursive, System.Collections.Generic.IEnumerable<string> folderIds, System.Threading.CancellationToken cancellationToken)
        {
            // Three query pairs, with recursive as a nullable bool, plus the folderIds list as the
            // body; the answer is read as a string.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submissionio/ExchangeExport", new object[] { "poolName", poolName, "packageName", packageName, "recursive", recursive }, true, folderIds, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> ExchangeImportAsync(string poolName, string packageName)
        {
            return ExchangeImportAsync(poolName, packageName, System.Threading.CancellationToken.None);
        }

        public string ExchangeImport(string poolName, string packageName)
        {
            return System.Threading.Tasks.Task.Run(async () => await ExchangeImportAsync(poolName, packageName, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> ExchangeImportAsync(string poolName, string packageName, System.Threading.CancellationToken cancellationToken)
        {
            // A POST whose body flag is false and body null, so only the two query pairs are sent;
            // unlike ExchangeExportAsync, no ID list goes with it.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submissionio/ExchangeImport", new object[] { "poolName", poolName, "packageName", packageName }, false, null, cancellationToken);
        }
    }

    /// <summary>
    /// Implements ISubmissionAdminServiceClientBase over the caller's HttpClient (its BaseAddress, default headers
    /// and lifetime apply). Routes, relative to the BaseAddress (query: scalar arguments; body: JSON;
    /// answer: JSON of the result, "file" = raw bytes, void = 200/204 with no body):
    /// <code>
    /// GET  api/submissionadmin/GetAllSubmissionFormats  query: -  body: -  answer: IEnumerable{SubmissionFormatDTO}
    /// GET  api/submissionadmin/GetAllNodeAttributeTypes  query: -  body: -  answer: IEnumerable{AttributeTypeDTO}
    /// </code>
    /// </summary>
    public partial class SubmissionAdminServiceClientBase : ISubmissionAdminServiceClientBase
    {
        /// <summary>
        /// As in the I/O client, this is the only state, shared by both admin calls.
        /// </summary>
        private readonly System.Net.Http.HttpClient _httpClient;

        public SubmissionAdminServiceClientBase(System.Net.Http.HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync()
        {
            return GetAllSubmissionFormatsAsync(System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<SubmissionFormatDTO> GetAllSubmissionFormats()
        {
            // Blocks on the thread pool like the I/O wrappers; having no arguments, it forwards
            // only CancellationToken.None.
            return System.Threading.Tasks.Task.Run(async () => await GetAllSubmissionFormatsAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Needs no input at all: a null query array, no body flag and a null body, so the GET
            // is just the route.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<SubmissionFormatDTO>>(_httpClient, "GET", "api/submissionadmin/GetAllSubmissionFormats", null, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<AttributeTypeDTO>> GetAllNodeAttributeTypesAsync()
        {
            return GetAllNodeAttributeTypesAsync(System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<AttributeTypeDTO> GetAllNodeAttributeTypes()
        {
            return System.Threading.Tasks.Task.Run(async () => await GetAllNodeAttributeTypesAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<AttributeTypeDTO>> GetAllNodeAttributeTypesAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Built exactly like GetAllSubmissionFormatsAsync apart from the route and the element
            // type the JSON answer is read into.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<AttributeTypeDTO>>(_httpClient, "GET", "api/submissionadmin/GetAllNodeAttributeTypes", null, false, null, cancellationToken);
        }
    }
}

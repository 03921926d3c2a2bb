namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
    using System = global::System;

    /// <summary>
    /// Implements IExploreAdminClientBase over the caller's HttpClient (its BaseAddress, default headers
    /// and lifetime apply). Routes, relative to the BaseAddress (query: scalar arguments; body: JSON;
    /// answer: JSON of the result, "file" = raw bytes, void = 200/204 with no body):
    /// <code>
    /// POST api/exploreadmin/AddAccessControlList  query: -  body: AccessControlListDTO  answer: void
    /// POST api/exploreadmin/UpdateAccessControlList  query: -  body: AccessControlListDTO  answer: void
    /// POST api/exploreadmin/DeleteAccessControlList  query: id  body: -  answer: void
    /// GET  api/exploreadmin/GetAccessControlList  query: idOrName  body: -  answer: AccessControlListDTO
    /// GET  api/exploreadmin/GetAllAccessControlLists  query: -  body: -  answer: IEnumerable{AccessControlListDTO}
    /// GET  api/exploreadmin/GetAllNamedPermissions  query: -  body: -  answer: IEnumerable{NamedPermissionDTO}
    /// POST api/exploreadmin/AddNamedPermission  query: -  body: NamedPermissionDTO  answer: void
    /// POST api/exploreadmin/UpdateNamedPermission  query: -  body: NamedPermissionDTO  answer: void
    /// POST api/exploreadmin/DeleteNamedPermission  query: id  body: -  answer: void
    /// GET  api/exploreadmin/GetNamedPermission  query: idOrName  body: -  answer: NamedPermissionDTO
    /// GET  api/exploreadmin/GetAllDocumentTypes  query: -  body: -  answer: IEnumerable{DocumentTypeDTO}
    /// GET  api/exploreadmin/GetAllAttributeTypes  query: -  body: -  answer: IEnumerable{AttributeTypeDTO}
    /// GET  api/exploreadmin/GetColumnLayouts  query: pane  body: -  answer: ColumnLayoutCollectionDto
    /// POST api/exploreadmin/ResetColumnLayout  query: layoutId, sortByOnly  body: -  answer: ColumnLayoutDto
    /// POST api/exploreadmin/UpdateColumnLayout  query: layoutId  body: ColumnLayoutBaseDto  answer: ColumnLayoutDto
    /// POST api/exploreadmin/DeleteColumnLayout  query: layoutId  body: -  answer: void
    /// POST api/exploreadmin/CreateColumnLayout  query: pane  body: ColumnLayoutBaseDto  answer: ColumnLayoutDto
    /// GET  api/exploreadmin/GetColumnLayoutConfiguration  query: pane, lang  body: -  answer: ColumnLayoutConfigurationDto
    /// POST api/exploreadmin/SetLastLayoutId  query: pane, layoutId, isPinned  body: -  answer: void
    /// POST api/exploreadmin/GetConfigArchive  query: -  body: IEnumerable{string}  answer: file
    /// GET  api/exploreadmin/GetDictionary  query: key, forceDatabaseAsSource, useCache  body: -  answer: DictionaryResultDTO
    /// </code>
    /// </summary>
    public partial class ExploreAdminClientBase : IExploreAdminClientBase
    {
        private readonly System.Net.Http.HttpClient _httpClient;

        public ExploreAdminClientBase(System.Net.Http.HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public System.Threading.Tasks.Task AddAccessControlListAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto)
        {
            return AddAccessControlListAsync(dto, System.Threading.CancellationToken.None);
        }

        public void AddAccessControlList(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto)
        {
            System.Threading.Tasks.Task.Run(async () => await AddAccessControlListAsync(dto, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task AddAccessControlListAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync(_httpClient, "POST", "api/exploreadmin/AddAccessControlList", null, true, dto, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateAccessControlListAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto)
        {
            return UpdateAccessControlListAsync(dto, System.Threading.CancellationToken.None);
        }

        public void UpdateAccessControlList(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateAccessControlListAsync(dto, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateAccessControlListAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync(_httpClient, "POST", "api/exploreadmin/UpdateAccessControlList", null, true, dto, cancellationToken);
        }

        public System.Threading.Tasks.Task DeleteAccessControlListAsync(string id)
        {
            return DeleteAccessControlListAsync(id, System.Threading.CancellationToken.None);
        }

        public void DeleteAccessControlList(string id)
        {
            System.Threading.Tasks.Task.Run(async () => await DeleteAccessControlListAsync(id, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task DeleteAccessControlListAsync(string id, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync(_httpClient, "POST", "api/exploreadmin/DeleteAccessControlList", new object[] { "id", id }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO> GetAccessControlListAsync(string idOrName)
        {
            return GetAccessControlListAsync(idOrName, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO GetAccessControlList(string idOrName)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetAccessControlListAsync(idOrName, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO> GetAccessControlListAsync(string idOrName, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO>(_httpClient, "GET", "api/exploreadmin/GetAccessControlList", new object[] { "idOrName", idOrName }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO>> GetAllAccessControlListsAsync()
        {
            return GetAllAccessControlListsAsync(System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO> GetAllAccessControlLists()
        {
            return System.Threading.Tasks.Task.Run(async () => await GetAllAccessControlListsAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO>> GetAllAccessControlListsAsync(System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO>>(_httpClient, "GET", "api/exploreadmin/GetAllAccessControlLists", null, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO>> GetAllNamedPermissionsAsync()
        {
            return GetAllNamedPermissionsAsync(System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO> GetAllNamedPermissions()
        {
            return System.Threading.Tasks.Task.Run(async () => await GetAllNamedPermissionsAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO>> GetAllNamedPermissionsAsync(System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO>>(_httpClient, "GET", "api/exploreadmin/GetAllNamedPermissions", null, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task AddNamedPermissionAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto)
        {
            return AddNamedPermissionAsync(dto, System.Threading.CancellationToken.None);
        }

        public void AddNamedPermission(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto)
        {
            System.Threading.Tasks.Task.Run(async () => await AddNamedPermissionAsync(dto, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task AddNamedPermissionAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync(_httpClient, "POST", "api/exploreadmin/AddNamedPermission", null, true, dto, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateNamedPermissionAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto)
        {
            return UpdateNamedPermissionAsync(dto, System.Threading.CancellationToken.None);
        }

        public void UpdateNamedPermission(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateNamedPermissionAsync(dto, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateNamedPermissionAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync(_httpClient, "POST", "api/exploreadmin/UpdateNamedPermission", null, true, dto, cancellationToken);
        }

        public System.Threading.Tasks.Task DeleteNamedPermissionAsync(string id)
        {
            return DeleteNamedPermissionAsync(id, System.Threading.CancellationToken.None);
        }

        public void DeleteNamedPermission(string id)
        {
            System.Threading.Tasks.Task.Run(async () => await DeleteNamedPermissionAsync(id, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task DeleteNamedPermissionAsync(string id, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync(_httpClient, "POST", "api/exploreadmin/DeleteNamedPermission", new object[] { "id", id }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO> GetNamedPermissionAsync(string idOrName)
        {
            return GetNamedPermissionAsync(idOrName, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO GetNamedPermission(string idOrName)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetNamedPermissionAsync(idOrName, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO> GetNamedPermissionAsync(string idOrName, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO>(_httpClient, "GET", "api/exploreadmin/GetNamedPermission", new object[] { "idOrName", idOrName }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentTypeDTO>> GetAllDocumentTypesAsync()
        {
            return GetAllDocumentTypesAsync(System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentTypeDTO> GetAllDocumentTypes()
        {
            return System.Threading.Tasks.Task.Run(async () => await GetAllDocumentTypesAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentTypeDTO>> GetAllDocumentTypesAsync(System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentTypeDTO>>(_httpClient, "GET", "api/exploreadmin/GetAllDocumentTypes", null, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeTypeDTO>> GetAllAttributeTypesAsync()
        {
            return GetAllAttributeTypesAsync(System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeTypeDTO> GetAllAttributeTypes()
        {
            return System.Threading.Tasks.Task.Run(async () => await GetAllAttributeTypesAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeTypeDTO>> GetAllAttributeTypesAsync(System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeTypeDTO>>(_httpClient, "GET", "api/exploreadmin/GetAllAttributeTypes", null, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutCollectionDto> GetColumnLayoutsAsync(System.Nullable<ColumnsLayoutPane> pane)
        {
            return GetColumnLayoutsAsync(pane, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutCollectionDto GetColumnLayouts(System.Nullable<ColumnsLayoutPane> pane)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetColumnLayoutsAsync(pane, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutCollectionDto> GetColumnLayoutsAsync(System.Nullable<ColumnsLayoutPane> pane, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutCollectionDto>(_httpClient, "GET", "api/exploreadmin/GetColumnLayouts", new object[] { "pane", pane }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> ResetColumnLayoutAsync(string layoutId, System.Nullable<bool> sortByOnly)
        {
            return ResetColumnLayoutAsync(layoutId, sortByOnly, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto ResetColumnLayout(string layoutId, System.Nullable<bool> sortByOnly)
        {
            return System.Threading.Tasks.Task.Run(async () => await ResetColumnLayoutAsync(layoutId, sortByOnly, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> ResetColumnLayoutAsync(string layoutId, System.Nullable<bool> sortByOnly, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto>(_httpClient, "POST", "api/exploreadmin/ResetColumnLayout", new object[] { "layoutId", layoutId, "sortByOnly", sortByOnly }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> UpdateColumnLayoutAsync(string layoutId, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto)
        {
            return UpdateColumnLayoutAsync(layoutId, dto, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto UpdateColumnLayout(string layoutId, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto)
        {
            return System.Threading.Tasks.Task.Run(async () => await UpdateColumnLayoutAsync(layoutId, dto, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> UpdateColumnLayoutAsync(string layoutId, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto>(_httpClient, "POST", "api/exploreadmin/UpdateColumnLayout", new object[] { "layoutId", layoutId }, true, dto, cancellationToken);
        }

        public System.Threading.Tasks.Task DeleteColumnLayoutAsync(string layoutId)
        {
            return DeleteColumnLayoutAsync(layoutId, System.Threading.CancellationToken.None);
        }

        public void DeleteColumnLayout(string layoutId)
        {
            System.Threading.Tasks.Task.Run(async () => await DeleteColumnLayoutAsync(layoutId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task DeleteColumnLayoutAsync(string layoutId, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync(_httpClient, "POST", "api/exploreadmin/DeleteColumnLayout", new object[] { "layoutId", layoutId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> CreateColumnLayoutAsync(System.Nullable<ColumnsLayoutPane> pane, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto)
        {
            return CreateColumnLayoutAsync(pane, dto, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto CreateColumnLayout(System.Nullable<ColumnsLayoutPane> pane, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto)
        {
            return System.Threading.Tasks.Task.Run(async () => await CreateColumnLayoutAsync(pane, dto, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> CreateColumnLayoutAsync(System.Nullable<ColumnsLayoutPane> pane, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto>(_httpClient, "POST", "api/exploreadmin/CreateColumnLayout", new object[] { "pane", pane }, true, dto, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutConfigurationDto> GetColumnLayoutConfigurationAsync(System.Nullable<ColumnsLayoutPane> pane, string lang)
        {
            return GetColumnLayoutConfigurationAsync(pane, lang, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutConfigurationDto GetColumnLayoutConfiguration(System.Nullable<ColumnsLayoutPane> pane, string lang)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetColumnLayoutConfigurationAsync(pane, lang, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutConfigurationDto> GetColumnLayoutConfigurationAsync(System.Nullable<ColumnsLayoutPane> pane, string lang, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutConfigurationDto>(_httpClient, "GET", "api/exploreadmin/GetColumnLayoutConfiguration", new object[] { "pane", pane, "lang", lang }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task SetLastLayoutIdAsync(System.Nullable<ColumnsLayoutPane> pane, string layoutId, System.Nullable<bool> isPinned)
        {
            return SetLastLayoutIdAsync(pane, layoutId, isPinned, System.Threading.CancellationToken.None);
        }

        public void SetLastLayoutId(System.Nullable<ColumnsLayoutPane> pane, string layoutId, System.Nullable<bool> isPinned)
        {
            System.Threading.Tasks.Task.Run(async () => await SetLastLayoutIdAsync(pane, layoutId, isPinned, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task SetLastLayoutIdAsync(System.Nullable<ColumnsLayoutPane> pane, string layoutId, System.Nullable<bool> isPinned, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync(_httpClient, "POST", "api/exploreadmin/SetLastLayoutId", new object[] { "pane", pane, "layoutId", layoutId, "isPinned", isPinned }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<FileResponse> GetConfigArchiveAsync(System.Collections.Generic.IEnumerable<string> paths)
        {
            return GetConfigArchiveAsync(paths, System.Threading.CancellationToken.None);
        }

        public FileResponse GetConfigArchive(System.Collections.Generic.IEnumerable<string> paths)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetConfigArchiveAsync(paths, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<FileResponse> GetConfigArchiveAsync(System.Collections.Generic.IEnumerable<string> paths, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendFileAsync(_httpClient, "POST", "api/exploreadmin/GetConfigArchive", null, true, paths, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO> GetDictionaryAsync(string key, System.Nullable<bool> forceDatabaseAsSource, System.Nullable<bool> useCache)
        {
            return GetDictionaryAsync(key, forceDatabaseAsSource, useCache, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO GetDictionary(string key, System.Nullable<bool> forceDatabaseAsSource, System.Nullable<bool> useCache)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetDictionaryAsync(key, forceDatabaseAsSource, useCache, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO> GetDictionaryAsync(string key, System.Nullable<bool> forceDatabaseAsSource, System.Nullable<bool> useCache, System.Threading.CancellationToken cancellationToken)
        {
            return ApiRequest.SendAsync<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO>(_httpClient, "GET", "api/exploreadmin/GetDictionary", new object[] { "key", key, "forceDatabaseAsSource", forceDatabaseAsSource, "useCache", useCache }, false, null, cancellationToken);
        }
    }
}

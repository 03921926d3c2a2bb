#pragma warning disable 1591

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    
    
    /// <summary>
    /// All operations are thread save. <see cref="IExploreAdmin"/> objects are do not implement state
    /// so it's possible to store them and use them in different threads. All operations are not
    /// cached and always are performed on SQL server. The only exception is getting column layouts that
    /// are serialized and cached by BL layer.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public interface IExploreAdminClientBase
    {
        /// <summary>
        /// Add new <see cref="AccessControlListDTO"/> to database.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Create Access Control List
        /// </remarks>
        /// <param name="dto">Object to be added.</param>
        System.Threading.Tasks.Task AddAccessControlListAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto);

        /// <summary>
        /// Add new <see cref="AccessControlListDTO"/> to database.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Create Access Control List
        /// </remarks>
        /// <param name="dto">Object to be added.</param>
        void AddAccessControlList(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto);
        
        /// <summary>
        /// Add new <see cref="AccessControlListDTO"/> to database.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Create Access Control List
        /// </remarks>
        /// <param name="dto">Object to be added.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task AddAccessControlListAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Update <see cref="AccessControlListDTO"/>.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Change Access Control List
        /// </remarks>
        /// <param name="dto">Object to be updated.</param>
        System.Threading.Tasks.Task UpdateAccessControlListAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto);

        /// <summary>
        /// Update <see cref="AccessControlListDTO"/>.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Change Access Control List
        /// </remarks>
        /// <param name="dto">Object to be updated.</param>
        void UpdateAccessControlList(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto);
        
        /// <summary>
        /// Update <see cref="AccessControlListDTO"/>.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Change Access Control List
        /// </remarks>
        /// <param name="dto">Object to be updated.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task UpdateAccessControlListAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Delete <see cref="AccessControlListDTO"/> with given id.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Delete Access Control List
        /// </remarks>
        /// <param name="id">Access control Id or Name</param>
        System.Threading.Tasks.Task DeleteAccessControlListAsync(string id);

        /// <summary>
        /// Delete <see cref="AccessControlListDTO"/> with given id.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Delete Access Control List
        /// </remarks>
        /// <param name="id">Access control Id or Name</param>
        void DeleteAccessControlList(string id);
        
        /// <summary>
        /// Delete <see cref="AccessControlListDTO"/> with given id.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Delete Access Control List
        /// </remarks>
        /// <param name="id">Access control Id or Name</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteAccessControlListAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO> GetAccessControlListAsync(string idOrName);

        /// <returns>OK</returns>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO GetAccessControlList(string idOrName);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO> GetAccessControlListAsync(string idOrName, System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO>> GetAllAccessControlListsAsync();

        /// <returns>OK</returns>
        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO> GetAllAccessControlLists();
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO>> GetAllAccessControlListsAsync(System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO>> GetAllNamedPermissionsAsync();

        /// <returns>OK</returns>
        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO> GetAllNamedPermissions();
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO>> GetAllNamedPermissionsAsync(System.Threading.CancellationToken cancellationToken);
        
        /// <remarks>
        /// Permissions needed: Create Permission
        /// </remarks>
        /// <param name="dto">Object to be added.</param>
        System.Threading.Tasks.Task AddNamedPermissionAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto);

        /// <summary>
        /// Add new permission to database. Does not create a role. Role can be created via access control list.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Create Permission
        /// </remarks>
        /// <param name="dto">Object to be added.</param>
        void AddNamedPermission(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto);
        
        /// <summary>
        /// Add new permission to database. Does not create a role. Role can be created via access control list.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Create Permission
        /// </remarks>
        /// <param name="dto">Object to be added.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task AddNamedPermissionAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Change permission to <see cref="NamedPermissionDTO"/>.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Change Permission
        /// </remarks>
        /// <param name="dto">Object to be updated.</param>
        System.Threading.Tasks.Task UpdateNamedPermissionAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto);

        /// <summary>
        /// Change permission to <see cref="NamedPermissionDTO"/>.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Change Permission
        /// </remarks>
        /// <param name="dto">Object to be updated.</param>
        void UpdateNamedPermission(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto);
        
        /// <summary>
        /// Change permission to <see cref="NamedPermissionDTO"/>.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Change Permission
        /// </remarks>
        /// <param name="dto">Object to be updated.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task UpdateNamedPermissionAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Remove permission with given id from database.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Delete Permission
        /// </remarks>
        /// <param name="id">Permission Id or name.</param>
        System.Threading.Tasks.Task DeleteNamedPermissionAsync(string id);

        /// <summary>
        /// Remove permission with given id from database.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Delete Permission
        /// </remarks>
        /// <param name="id">Permission Id or name.</param>
        void DeleteNamedPermission(string id);
        
        /// <summary>
        /// Remove permission with given id from database.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Delete Permission
        /// </remarks>
        /// <param name="id">Permission Id or name.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteNamedPermissionAsync(string id, System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO> GetNamedPermissionAsync(string idOrName);

        /// <returns>OK</returns>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO GetNamedPermission(string idOrName);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO> GetNamedPermissionAsync(string idOrName, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Get all document types in database.
        /// </summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentTypeDTO>> GetAllDocumentTypesAsync();

        /// <summary>
        /// Get all document types in database.
        /// </summary>
        /// <returns>OK</returns>
        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentTypeDTO> GetAllDocumentTypes();
        
        /// <summary>
        /// Get all document types in database.
        /// </summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentTypeDTO>> GetAllDocumentTypesAsync(System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Get all attribute types in database.
        /// </summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeTypeDTO>> GetAllAttributeTypesAsync();

        /// <summary>
        /// Get all attribute types in database.
        /// </summary>
        /// <returns>OK</returns>
        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeTypeDTO> GetAllAttributeTypes();
        
        /// <summary>
        /// Get all attribute types in database.
        /// </summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeTypeDTO>> GetAllAttributeTypesAsync(System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutCollectionDto> GetColumnLayoutsAsync(System.Nullable<ColumnsLayoutPane> pane);

        /// <returns>OK</returns>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutCollectionDto GetColumnLayouts(System.Nullable<ColumnsLayoutPane> pane);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutCollectionDto> GetColumnLayoutsAsync(System.Nullable<ColumnsLayoutPane> pane, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Reset column layout to default.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Settings
        /// </remarks>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> ResetColumnLayoutAsync(string layoutId, System.Nullable<bool> sortByOnly);

        /// <summary>
        /// Reset column layout to default.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Settings
        /// </remarks>
        /// <returns>OK</returns>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto ResetColumnLayout(string layoutId, System.Nullable<bool> sortByOnly);
        
        /// <summary>
        /// Reset column layout to default.
        /// </summary>
        /// <remarks>
        /// Permissions needed: Settings
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> ResetColumnLayoutAsync(string layoutId, System.Nullable<bool> sortByOnly, System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> UpdateColumnLayoutAsync(string layoutId, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto);

        /// <returns>OK</returns>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto UpdateColumnLayout(string layoutId, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> UpdateColumnLayoutAsync(string layoutId, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto, System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteColumnLayoutAsync(string layoutId);

        void DeleteColumnLayout(string layoutId);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task DeleteColumnLayoutAsync(string layoutId, System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> CreateColumnLayoutAsync(System.Nullable<ColumnsLayoutPane> pane, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto);

        /// <returns>OK</returns>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto CreateColumnLayout(System.Nullable<ColumnsLayoutPane> pane, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto> CreateColumnLayoutAsync(System.Nullable<ColumnsLayoutPane> pane, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto, System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutConfigurationDto> GetColumnLayoutConfigurationAsync(System.Nullable<ColumnsLayoutPane> pane, string lang);

        /// <returns>OK</returns>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutConfigurationDto GetColumnLayoutConfiguration(System.Nullable<ColumnsLayoutPane> pane, string lang);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutConfigurationDto> GetColumnLayoutConfigurationAsync(System.Nullable<ColumnsLayoutPane> pane, string lang, System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task SetLastLayoutIdAsync(System.Nullable<ColumnsLayoutPane> pane, string layoutId, System.Nullable<bool> isPinned);

        void SetLastLayoutId(System.Nullable<ColumnsLayoutPane> pane, string layoutId, System.Nullable<bool> isPinned);
        
        /// <returns>OK</returns>
        System.Threading.Tasks.Task SetLastLayoutIdAsync(System.Nullable<ColumnsLayoutPane> pane, string layoutId, System.Nullable<bool> isPinned, System.Threading.CancellationToken cancellationToken);
        
        /// <remarks>
        /// Permissions needed: Settings
        /// </remarks>
        /// <returns>A stream containing the archive</returns>
        System.Threading.Tasks.Task<FileResponse> GetConfigArchiveAsync(System.Collections.Generic.IEnumerable<string> paths);

        /// <remarks>
        /// Permissions needed: Settings
        /// </remarks>
        /// <returns>A stream containing the archive</returns>
        FileResponse GetConfigArchive(System.Collections.Generic.IEnumerable<string> paths);
        
        /// <remarks>
        /// Permissions needed: Settings
        /// </remarks>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>A stream containing the archive</returns>
        System.Threading.Tasks.Task<FileResponse> GetConfigArchiveAsync(System.Collections.Generic.IEnumerable<string> paths, System.Threading.CancellationToken cancellationToken);
        
        /// <remarks>
        /// Permissions needed: View Permissions Diagram
        /// </remarks>
        /// <param name="key">The key representing the system dictionary to request. For example: Operations, Permissions, SqlHelper.</param>
        /// <param name="forceDatabaseAsSource">True to always retrieve the system dictionary from the database and ignore caching
        /// in physical the cache files. Use with caution, this operation is considered slow.</param>
        /// <param name="useCache">True to force writing retrieved dictionary into the physical cache files. Default is true.
        /// Use this with caution because each new pane version, e.g. office 1.5z0, 1.4z5 will create its own cache files requesting
        /// (given enough users) considerable storage space.</param>
        /// <returns>An object containing data of the requested system dictionary.</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO> GetDictionaryAsync(string key, System.Nullable<bool> forceDatabaseAsSource, System.Nullable<bool> useCache);

        /// <remarks>
        /// Permissions needed: View Permissions Diagram
        /// </remarks>
        /// <param name="key">The key representing the system dictionary to request. For example: Operations, Permissions, SqlHelper.</param>
        /// <param name="forceDatabaseAsSource">True to always retrieve the system dictionary from the database and ignore caching
        /// in physical the cache files. Use with caution, this operation is considered slow.</param>
        /// <param name="useCache">True to force writing retrieved dictionary into the physical cache files. Default is true.
        /// Use this with caution because each new pane version, e.g. office 1.5z0, 1.4z5 will create its own cache files requesting
        /// (given enough users) considerable storage space.</param>
        /// <returns>An object containing data of the requested system dictionary.</returns>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO GetDictionary(string key, System.Nullable<bool> forceDatabaseAsSource, System.Nullable<bool> useCache);
        
        /// <remarks>
        /// Permissions needed: View Permissions Diagram
        /// </remarks>
        /// <param name="key">The key representing the system dictionary to request. For example: Operations, Permissions, SqlHelper.</param>
        /// <param name="forceDatabaseAsSource">True to always retrieve the system dictionary from the database and ignore caching
        /// in physical the cache files. Use with caution, this operation is considered slow.</param>
        /// <param name="useCache">True to force writing retrieved dictionary into the physical cache files. Default is true.
        /// Use this with caution because each new pane version, e.g. office 1.5z0, 1.4z5 will create its own cache files requesting
        /// (given enough users) considerable storage space.</param>
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <returns>An object containing data of the requested system dictionary.</returns>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO> GetDictionaryAsync(string key, System.Nullable<bool> forceDatabaseAsSource, System.Nullable<bool> useCache, System.Threading.CancellationToken cancellationToken);
    }
}

#pragma warning restore 1591

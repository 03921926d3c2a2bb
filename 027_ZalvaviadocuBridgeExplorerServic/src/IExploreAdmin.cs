#pragma warning disable 1591

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    
    
    /// <summary>
    /// All operations are thread save. <see cref="IExploreAdmin"/> objects are do not implement state
    /// so it's possible to store them and use them in different threads. All operations are not
    /// cached and always are performed on SQL server. The only exception is getting column layouts that
    /// are serialized and cached by BL layer.
    /// </summary>
    public interface IExploreAdmin
    {
        void AddAccessControlList(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto);
        
        void UpdateAccessControlList(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO dto);
        
        void DeleteAccessControlList(string id);
        
        /// <summary>
        /// The lookup parameter is named idOrName, while DeleteAccessControlList's parameter is
        /// named only id.
        /// </summary>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO GetAccessControlList(string idOrName);
        
        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AccessControlListDTO> GetAllAccessControlLists();
        
        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO> GetAllNamedPermissions();
        
        void AddNamedPermission(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto);
        
        void UpdateNamedPermission(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO dto);
        
        void DeleteNamedPermission(string id);
        
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.NamedPermissionDTO GetNamedPermission(string idOrName);
        
        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentTypeDTO> GetAllDocumentTypes();
        
        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.AttributeTypeDTO> GetAllAttributeTypes();
        
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutCollectionDto GetColumnLayouts(ColumnsLayoutPane pane);
        
        /// <summary>
        /// Default values on interface parameters are bound at the call site from the static type.
        /// Calls through IExploreAdmin therefore get sortByOnly false whatever default an
        /// implementing class declares.
        /// </summary>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto ResetColumnLayout(string layoutId, bool sortByOnly = false);
        
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto UpdateColumnLayout(string layoutId, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto);
        
        void DeleteColumnLayout(string layoutId);
        
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutDto CreateColumnLayout(ColumnsLayoutPane pane, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutBaseDto dto);
        
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.ColumnLayoutConfigurationDto GetColumnLayoutConfiguration(ColumnsLayoutPane pane, string lang);
        
        /// <summary>
        /// isPinned defaults to false under the same call-site rule. Here pane is a plain enum,
        /// while IExploreAdminClientBase takes it as Nullable.
        /// </summary>
        void SetLastColumnLayout(ColumnsLayoutPane pane, string id, bool isPinned = false);
        
        /// <summary>
        /// Returns the archive as a Stream built from the given paths, and the caller reads it and
        /// disposes of it when finished.
        /// </summary>
        System.IO.Stream GetConfigArchive(System.Collections.Generic.IEnumerable<string> paths);
        
        /// <summary>
        /// Omitting both optional arguments reads with forceDatabaseAsSource false and useCache
        /// true, so caching is on unless the caller turns it off.
        /// </summary>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO GetDictionary(string key, bool forceDatabaseAsSource = false, bool useCache = true);
        
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO> GetDictionaryAsync(string key, bool forceDatabaseAsSource = false, bool useCache = true);
    }
}

#pragma warning restore 1591

using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    /// <summary>
    /// IExploreAdmin over the generated ExploreAdminClientBase; each member forwards one request.
    /// </summary>
    public class ExploreAdminClient : IExploreAdmin
    {
        private readonly ExploreAdminClientBase _base;

        /// <summary>
        /// The admin operations are served by the explorer service, under the same name.
        /// </summary>
        public static string ServiceName => "ExplorerService";

        /// <summary>
        /// The HttpClient is not disposed here; the caller owns it.
        /// </summary>
        public ExploreAdminClient(HttpClient httpClient)
        {
            _base = new ExploreAdminClientBase(httpClient);
        }

        public void AddAccessControlList(AccessControlListDTO dto)
        {
            _base.AddAccessControlList(dto);
        }

        public void UpdateAccessControlList(AccessControlListDTO dto)
        {
            _base.UpdateAccessControlList(dto);
        }

        public void DeleteAccessControlList(string id)
        {
            _base.DeleteAccessControlList(id);
        }

        public AccessControlListDTO GetAccessControlList(string idOrName)
        {
            return _base.GetAccessControlList(idOrName);
        }

        public IEnumerable<AccessControlListDTO> GetAllAccessControlLists()
        {
            return _base.GetAllAccessControlLists();
        }

        public IEnumerable<NamedPermissionDTO> GetAllNamedPermissions()
        {
            return _base.GetAllNamedPermissions();
        }

        public void AddNamedPermission(NamedPermissionDTO dto)
        {
            _base.AddNamedPermission(dto);
        }

        public void UpdateNamedPermission(NamedPermissionDTO dto)
        {
            _base.UpdateNamedPermission(dto);
        }

        public void DeleteNamedPermission(string id)
        {
            _base.DeleteNamedPermission(id);
        }

        public NamedPermissionDTO GetNamedPermission(string idOrName)
        {
            return _base.GetNamedPermission(idOrName);
        }

        public IEnumerable<DocumentTypeDTO> GetAllDocumentTypes()
        {
            return _base.GetAllDocumentTypes();
        }

        public IEnumerable<AttributeTypeDTO> GetAllAttributeTypes()
        {
            return _base.GetAllAttributeTypes();
        }

        public ColumnLayoutCollectionDto GetColumnLayouts(ColumnsLayoutPane pane)
        {
            return _base.GetColumnLayouts(pane);
        }

        public ColumnLayoutDto ResetColumnLayout(string layoutId, bool sortByOnly = false)
        {
            return _base.ResetColumnLayout(layoutId, sortByOnly);
        }

        public ColumnLayoutDto UpdateColumnLayout(string layoutId, ColumnLayoutBaseDto dto)
        {
            return _base.UpdateColumnLayout(layoutId, dto);
        }

        public void DeleteColumnLayout(string layoutId)
        {
            _base.DeleteColumnLayout(layoutId);
        }

        public ColumnLayoutDto CreateColumnLayout(ColumnsLayoutPane pane, ColumnLayoutBaseDto dto)
        {
            return _base.CreateColumnLayout(pane, dto);
        }

        public ColumnLayoutConfigurationDto GetColumnLayoutConfiguration(ColumnsLayoutPane pane, string lang)
        {
            return _base.GetColumnLayoutConfiguration(pane, lang);
        }

        public void SetLastColumnLayout(ColumnsLayoutPane pane, string id, bool isPinned = false)
        {
            _base.SetLastLayoutId(pane, id, isPinned);
        }

        /// <summary>
        /// The caller reads and disposes the returned stream.
        /// </summary>
        public Stream GetConfigArchive(IEnumerable<string> paths)
        {
            return _base.GetConfigArchive(paths).Stream;
        }

        public DictionaryResultDTO GetDictionary(string key, bool forceDatabaseAsSource = false, bool useCache = true)
        {
            return _base.GetDictionary(key, forceDatabaseAsSource, useCache);
        }

        public Task<DictionaryResultDTO> GetDictionaryAsync(string key, bool forceDatabaseAsSource = false, bool useCache = true)
        {
            return _base.GetDictionaryAsync(key, forceDatabaseAsSource, useCache);
        }
    }
}

// Stand-in for the remote docuBridge Explorer service (legacy v1: explore and exploreadmin).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace ZalvaviaServices
{
    /// <summary>
    /// Search, get, create, copy, delete and update archive objects of the shared <see cref="DocuBridgeStore"/>,
    /// their attributes and permissions, procedures on them and the dictionaries. Search criteria are the XML
    /// SearchCriteria writes: &lt;criteria&gt; with &lt;condition key op value/&gt; and &lt;group op="AND|OR"&gt;
    /// elements; a document is found with the versions a condition holds for.
    /// </summary>
    public class ExplorerService : ServiceModule
    {
        private const int PageSize = 50;
        private readonly DocuBridgeStore _store;
        private readonly Dictionary<string, List<DocumentDTO>> _pendingResults = new Dictionary<string, List<DocumentDTO>>();

        public ExplorerService(DocuBridgeStore store) : base("ExplorerService", DocuBridgeStore.JsonSettings)
        {
            _store = store;
            Route("POST", "api/explore/Search", r => Search(Body<SearchRequestDTO>(r)));
            Route("GET", "api/explore/ContinueSearch", r => _store.Locked(() => Page(r.QueryString("resultId"))));
            Route("POST", "api/explore/Get", r => _store.Locked(() => Body<string[]>(r).Select(_store.Find).Where(o => o != null).ToList()));
            Route("POST", "api/explore/Create", Create);
            Route("POST", "api/explore/Copy", Copy);
            Route("POST", "api/explore/Delete", Delete);
            Route("POST", "api/explore/Update", Update);
            Route("POST", "api/explore/UpdateSelective", UpdateSelective);
            Route("POST", "api/explore/ExecuteProcedure", ExecuteProcedure);
            Route("POST", "api/explore/SuggestVersion", SuggestVersion);
            Route("GET", "api/exploreadmin/GetDictionary", r => _store.Locked(() => new DictionaryResultDTO
            {
                Items = _store.Store.Dictionaries.TryGetValue(r.QueryString("key") ?? string.Empty, out var items) ? items : throw ServiceException.NotFound("Dictionary " + r.QueryString("key"))
            }));
        }

        private object Search(SearchRequestDTO request)
        {
            var criteria = XElement.Parse(request.CriteriaString);
            var condition = criteria.Elements().FirstOrDefault();
            return _store.Locked(() =>
            {
                var found = new List<DocumentDTO>();
                foreach (var document in _store.Store.Documents)
                {
                    var versions = document.Versions ?? new List<VersionDTO>();
                    var matching = versions.Where(v => condition == null || Holds(condition, document, v)).ToList();
                    if (matching.Count > 0 || (versions.Count == 0 && (condition == null || Holds(condition, document, null))))
                    {
                        var copy = DocuBridgeStore.Clone(document);
                        copy.Versions = DocuBridgeStore.Clone(matching);
                        found.Add(copy);
                    }
                }

                var resultId = Guid.NewGuid().ToString("N");
                _pendingResults[resultId] = found;
                return Page(resultId);
            });
        }

        private SearchResultDTO Page(string resultId)
        {
            if (resultId == null || !_pendingResults.TryGetValue(resultId, out var pending))
            {
                throw ServiceException.NotFound("Search result " + resultId);
            }

            var items = pending.Take(PageSize).ToList();
            pending.RemoveRange(0, items.Count);
            if (pending.Count == 0)
            {
                _pendingResults.Remove(resultId);
            }

            return new SearchResultDTO
            {
                Items = items.Cast<DVOBaseDTO>().ToList(),
                State = pending.Count > 0 ? PartitionedResultState.Incomplete : PartitionedResultState.Complete,
                ResultId = pending.Count > 0 ? resultId : null
            };
        }

        private static bool Holds(XElement condition, DocumentDTO document, VersionDTO version)
        {
            switch (condition.Name.LocalName)
            {
                case "group":
                    var parts = condition.Elements().Select(c => Holds(c, document, version));
                    return string.Equals((string)condition.Attribute("op"), "OR", StringComparison.OrdinalIgnoreCase) ? parts.Any(p => p) : parts.All(p => p);
                case "condition":
                    return DocuBridgeStore.Satisfies(DocuBridgeStore.Values((string)condition.Attribute("key") ?? string.Empty, document, version),
                        (string)condition.Attribute("op"), (string)condition.Attribute("value"));
                default:
                    throw new ServiceException(400, "Unknown search element '" + condition.Name.LocalName + "'.");
            }
        }

        /// <summary>
        /// A new document (with a first version and object), a new version of the document the version
        /// names (with an object), or a new object in the version the object names.
        /// </summary>
        private object Create(ServiceRequest r)
        {
            var options = ParseEnum<CreateOptions>(r.QueryString("options"));
            var unit = Body<DVOUnitDTO>(r);
            return _store.Locked(() =>
            {
                var setCurrent = options.HasFlag(CreateOptions.SetCurrentVersion);
                DocumentDTO document;
                VersionDTO version;
                if (unit.Document != null)
                {
                    document = _store.NewDocument(r.UserId, unit.Document.Description, unit.Document.TypeKey, unit.Document.Attributes);
                    version = _store.NewVersion(r.UserId, document, unit.Version?.VersionNo, unit.Version?.Attributes, setCurrent);
                }
                else if (unit.Version != null)
                {
                    document = (DocumentDTO)_store.Get(unit.Version.DocumentId ?? throw new ServiceException(400, "The version names no document."));
                    version = _store.NewVersion(r.UserId, document, unit.Version.VersionNo, unit.Version.Attributes, setCurrent);
                }
                else
                {
                    version = (VersionDTO)_store.Get(unit.InfoObject?.VersionId ?? throw new ServiceException(400, "Nothing to create."));
                    document = _store.DocumentOf(version);
                    if (setCurrent)
                    {
                        document.CurrentVersionId = version.Id;
                    }
                }

                var infoObject = unit.InfoObject == null ? null : _store.AddObject(r.UserId, version, unit.InfoObject);
                var result = new Dictionary<CreateResultEnum, string>
                {
                    [CreateResultEnum.CreatedDocumentId] = document.Id,
                    [CreateResultEnum.CreatedVersionId] = version.Id
                };
                if (infoObject != null)
                {
                    result[CreateResultEnum.CreatedOid] = infoObject.Id;
                }

                return result;
            });
        }

        /// <summary>
        /// Copies an object (or the current object of a document or version) into a new document or a new
        /// version of its document; answers the id of the copy.
        /// </summary>
        private object Copy(ServiceRequest r)
        {
            var method = ParseEnum<CreateMethod>(r.QueryString("method"));
            var options = ParseEnum<CreateOptions>(r.QueryString("options"));
            var unit = Body<DVOUnitDTO>(r) ?? new DVOUnitDTO();
            return _store.Locked(() =>
            {
                var source = _store.Get(r.QueryString("sourceObjectId"));
                if (source is DocumentDTO sourceDocument)
                {
                    source = _store.Get(sourceDocument.CurrentVersionId ?? throw new ServiceException(400, "The document has no version."));
                }

                if (source is VersionDTO sourceVersion)
                {
                    source = _store.Get(sourceVersion.CurrentObjectId ?? throw new ServiceException(400, "The version has no object."));
                }

                var infoObject = (InfoObjectDTO)source;
                var fromDocument = _store.DocumentOf(infoObject);
                var document = method == CreateMethod.CreateNewDocument
                    ? _store.NewDocument(r.UserId, unit.Document?.Description ?? fromDocument.Description, unit.Document?.TypeKey ?? fromDocument.TypeKey,
                        (unit.Document?.Attributes?.Count ?? 0) > 0 ? unit.Document.Attributes : fromDocument.Attributes)
                    : fromDocument;
                var version = _store.NewVersion(r.UserId, document, unit.Version?.VersionNo, _store.VersionOf(infoObject).Attributes, options.HasFlag(CreateOptions.SetCurrentVersion));
                return _store.AddObject(r.UserId, version, infoObject).Id;
            });
        }

        /// <summary>
        /// Deletes each object with what it holds; answers the counts of documents, versions and objects per id.
        /// An unknown id counts nothing when blind, else fails.
        /// </summary>
        private object Delete(ServiceRequest r)
        {
            var blind = r.QueryBool("blind") == true;
            var ids = Body<string[]>(r);
            return _store.Locked(() => ids.Select(id =>
            {
                var dvo = _store.Find(id);
                switch (dvo)
                {
                    case DocumentDTO document:
                        _store.Store.Documents.Remove(document);
                        RemoveContent((document.Versions ?? new List<VersionDTO>()).SelectMany(v => v.InfoObjects ?? new List<InfoObjectDTO>()));
                        return new FunctionResultDTO { DocumentCount = 1, VersionCount = document.Versions?.Count ?? 0, ObjectCount = document.InfoObjects().Count() };
                    case VersionDTO version:
                        var owner = _store.DocumentOf(version);
                        owner.Versions.Remove(version);
                        if (owner.CurrentVersionId == version.Id)
                        {
                            owner.CurrentVersionId = owner.Versions.LastOrDefault()?.Id;
                        }

                        RemoveContent(version.InfoObjects ?? new List<InfoObjectDTO>());
                        return new FunctionResultDTO { VersionCount = 1, ObjectCount = version.InfoObjects?.Count ?? 0 };
                    case InfoObjectDTO infoObject:
                        var holder = _store.VersionOf(infoObject);
                        holder.InfoObjects.Remove(infoObject);
                        if (holder.CurrentObjectId == infoObject.Id)
                        {
                            holder.CurrentObjectId = holder.InfoObjects.LastOrDefault()?.Id;
                        }

                        RemoveContent(new[] { infoObject });
                        return new FunctionResultDTO { ObjectCount = 1 };
                    default:
                        return blind ? new FunctionResultDTO() : throw ServiceException.NotFound("Object " + id);
                }
            }).ToList());
        }

        private void RemoveContent(IEnumerable<InfoObjectDTO> infoObjects)
        {
            foreach (var simpleObject in infoObjects.OfType<SimpleObjectDTO>().Where(o => o.RefFile != null))
            {
                _store.Content.Remove(simpleObject.RefFile);
            }
        }

        /// <summary>
        /// Takes over the properties of each object (its versions and objects stay as they are).
        /// </summary>
        private object Update(ServiceRequest r)
        {
            var dtos = Body<DVOBaseDTO[]>(r);
            return _store.Locked<object>(() =>
            {
                foreach (var dto in dtos)
                {
                    var stored = _store.Get(dto.Id);
                    if (stored.GetType() != dto.GetType())
                    {
                        throw new ServiceException(400, $"Object {dto.Id} is a {stored.GetType().Name}, not a {dto.GetType().Name}.");
                    }

                    foreach (var property in stored.GetType().GetProperties().Where(p => p.CanWrite && p.Name != nameof(DocumentDTO.Versions) && p.Name != nameof(VersionDTO.InfoObjects)))
                    {
                        var value = property.GetValue(dto);
                        if (value != null || !property.PropertyType.IsClass)
                        {
                            property.SetValue(stored, value);
                        }
                    }

                    stored.UpdatedBy = r.UserId;
                    stored.UpdateDate = DateTime.Now;
                }

                return null;
            });
        }

        private object UpdateSelective(ServiceRequest r)
        {
            var updates = Body<PropertyUpdateDTO[]>(r);
            return _store.Locked<object>(() =>
            {
                foreach (var update in updates)
                {
                    foreach (var dvo in (update.Ids ?? new string[0]).Select(_store.Get))
                    {
                        foreach (var action in update.Actions ?? new PropertyUpdateActionDTO[0])
                        {
                            Apply(dvo, action);
                        }

                        dvo.UpdatedBy = r.UserId;
                        dvo.UpdateDate = DateTime.Now;
                    }
                }

                return null;
            });
        }

        private void Apply(DVOBaseDTO dvo, PropertyUpdateActionDTO action)
        {
            dvo.Attributes = dvo.Attributes ?? new List<AttributeDTO>();
            var permissions = (dvo.Permissions ?? new List<PermissionDTO>()).ToList();
            switch (action)
            {
                case SetAttributeActionDTO set:
                    dvo.Attributes.RemoveAll(a => a.Key == set.Key);
                    if (set.Value != null && set.Value.Length > 0)
                    {
                        dvo.Attributes.Add(new AttributeDTO { Key = set.Key, Value = set.Value.ToList() });
                    }

                    break;
                case ChangeAttributeActionDTO change:
                    var attribute = dvo.Attributes.FirstOrDefault(a => a.Key == change.Key);
                    if (attribute == null)
                    {
                        dvo.Attributes.Add(attribute = new AttributeDTO { Key = change.Key, Value = new List<object>() });
                    }

                    var remove = (change.RemoveValue ?? new object[0]).Select(Text).ToList();
                    attribute.Value.RemoveAll(v => remove.Contains(Text(v)));
                    attribute.Value.AddRange((change.AddValue ?? new object[0]).Where(v => attribute.Value.All(x => Text(x) != Text(v))));
                    break;
                case ClearPermissionActionDTO _:
                    permissions.Clear();
                    break;
                case SetPermissionActionDTO permission:
                    permissions.RemoveAll(p => p.SubjectType == permission.SubjectType && p.SubjectId == permission.SubjectId);
                    permissions.Add(new PermissionDTO { Id = _store.NewId("P"), SubjectType = permission.SubjectType, SubjectId = permission.SubjectId, Value = permission.Value });
                    break;
                default:
                    throw new ServiceException(400, "Unknown update action " + action?.GetType().Name + ".");
            }

            dvo.Permissions = permissions;
        }

        private static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Records the procedure call; true when every object exists.
        /// </summary>
        private object ExecuteProcedure(ServiceRequest r)
        {
            var call = Body<ExecuteProcedureDTO>(r);
            return _store.Locked(() =>
            {
                _store.Store.ExecutedProcedures.Add(call);
                return (call.ObjectIds ?? new string[0]).All(id => _store.Find(id) != null);
            });
        }

        private object SuggestVersion(ServiceRequest r)
        {
            var documentIds = Body<string[]>(r);
            return _store.Locked(() => new SuggestedVersionDTO
            {
                VersionNo = r.QueryString("setTo") ?? DocuBridgeStore.NextVersionNo((DocumentDTO)_store.Get(documentIds.First()))
            });
        }

        private static T ParseEnum<T>(string value) where T : struct => string.IsNullOrEmpty(value) ? default : (T)Enum.Parse(typeof(T), value, true);
    }
}

/*
 * Serves three service interfaces by forwarding each call to one of three base clients that share
 * a single HttpClient. Document-editing calls (snapshots, views, nodes, annotations, volumes,
 * reports, notes) go to _client, pool, import, publish and exchange calls go to _io, and format
 * and attribute-type lookups go to _admin. Most methods pass their arguments through and return
 * the base result unchanged. The rest adapt shapes: they reorder parameters, pack arguments into
 * request DTOs, materialize enumerables with ToArray while keeping null as null, return only a
 * response's Stream, or turn a 204 ApiException into a null item. Most operations come as a
 * synchronous method plus a Task-returning twin that calls the matching Async base method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    /// <summary>
    /// Implements all three interfaces on one instance, so a single object can be handed to code
    /// that needs any of them. Each interface method is forwarded to the base client that owns that
    /// group of calls.
    /// </summary>
    public class SubmissionServiceClient : 
        ISubmissionService,
        ISubmissionIOService,
        ISubmissionAdminService
    {
        /// <summary>
        /// Target of every snapshot-, view- and document-level call, covering both the synchronous
        /// and the Async forms.
        /// </summary>
        private readonly SubmissionServiceClientBase _client;
        /// <summary>
        /// Target of the pool, folder, file, import, debug-package, publish, licensing and exchange
        /// calls.
        /// </summary>
        private readonly SubmissionIOServiceClientBase _io;
        /// <summary>
        /// Target of only four calls: the two lookups of submission formats and node attribute
        /// types, each in a synchronous and an Async form.
        /// </summary>
        private readonly SubmissionAdminServiceClientBase _admin;

        /// <summary>
        /// Static and expression-bodied, so it can be read without an instance and yields the same
        /// literal on every access.
        /// </summary>
        public static string ServiceName => "SubmissionService";

        /// <summary>
        /// The same HttpClient instance is handed to all three base clients, so they share one
        /// client object rather than each getting its own. The argument is not checked for null
        /// here. This class does not implement IDisposable, so the HttpClient's lifetime stays with
        /// whoever created it.
        /// </summary>
        public SubmissionServiceClient(HttpClient httpClient)
        {
            _client = new SubmissionServiceClientBase(httpClient);
            _io = new SubmissionIOServiceClientBase(httpClient);
            _admin = new SubmissionAdminServiceClientBase(httpClient);
        }

        /// <summary>
        /// Returns the base string unchanged. The snapshotId that the other methods take is a plain
        /// string passed along as-is; nothing here links the two.
        /// </summary>
        public string Use(string containerId)
        {
            return _client.Use(containerId);
        }

        public void Discard(string snapshotId)
        {
            _client.Discard(snapshotId);
        }

        /// <summary>
        /// In C# optional parameters must come last, so viewId sits at the end here while the base
        /// call takes it before descriptor. A null viewId is forwarded as null.
        /// </summary>
        public ViewDTO CreateView(string snapshotId, string partId, ViewDescriptorDTO descriptor, int? viewId = null)
        {
            return _client.CreateView(snapshotId, partId, viewId, descriptor);
        }

        public void CloseView(int viewId)
        {
            _client.CloseView(viewId);
        }

        /// <summary>
        /// Like every snapshotId-plus-generation method below, the generation number goes through
        /// untouched. The wrapper does no range or consistency check on it, so any rejection comes
        /// from the base call as an exception.
        /// </summary>
        public void Lock(string snapshotId, int generation, string id, LockType type, bool autoRelease)
        {
            _client.Lock(snapshotId, generation, id, type, autoRelease);
        }

        public void Release(string snapshotId, int generation, string id)
        {
            _client.Release(snapshotId, generation, id);
        }

        /// <summary>
        /// Takes only the snapshotId, with no generation and no id, unlike Lock and Release.
        /// </summary>
        public void ReleaseAll(string snapshotId)
        {
            _client.ReleaseAll(snapshotId);
        }

        public void SaveChanges(string snapshotId)
        {
            _client.SaveChanges(snapshotId);
        }

        public void UpdateNode(string snapshotId, int generation, NodeDTO node)
        {
            _client.UpdateNode(snapshotId, generation, node);
        }

        /// <summary>
        /// ids and update are packed into one UpdateNodesRequestDTO, and mode moves ahead of it in
        /// the base call. The ids array reference is assigned directly, not copied with ToArray as
        /// the IEnumerable parameters elsewhere are.
        /// </summary>
        public void UpdateNodes(string snapshotId, int generation, string[] ids, NodeUpdateDTO update, OperationMode mode)
        {
            _client.UpdateNodes(snapshotId, generation, mode, new UpdateNodesRequestDTO
            {
                Ids = ids,
                Update = update
            });
        }

        public string AddNode(string snapshotId, int generation, string relatedId, NodeRelation relation, NodeDTO node)
        {
            return _client.AddNode(snapshotId, generation, relatedId, relation, node);
        }

        public void MoveItem(string snapshotId, int generation, string id, string relatedId, NodeRelation relation)
        {
            _client.MoveItem(snapshotId, generation, id, relatedId, relation);
        }

        /// <summary>
        /// Returns the base string unchanged. relatedId and relation come before the source item
        /// here, which is the same order the base call uses.
        /// </summary>
        public string CopyItem(string snapshotId, int generation, string relatedId, NodeRelation relation, string sourceItemId, ViewDataDTO sourceViewData)
        {
            return _client.CopyItem(snapshotId, generation, relatedId, relation, sourceItemId, sourceViewData);
        }

        public void DeleteItem(string snapshotId, int generation, string itemId)
        {
            _client.DeleteItem(snapshotId, generation, itemId);
        }

        public void DeleteItems(string snapshotId, int generation, string parentId, ViewItemType itemTypes)
        {
            _client.DeleteItems(snapshotId, generation, parentId, itemTypes);
        }

        public AnnotationResultDTO GetAnnotations(int viewId, AnnotationSearchCriteriaDTO criteria)
        {
            return _client.GetAnnotations(viewId, criteria);
        }

        /// <summary>
        /// When resultId is omitted, null is forwarded; the wrapper adds no paging or continuation
        /// logic of its own.
        /// </summary>
        public ItemResultDTO GetSubItems(int viewId, string id, ViewItemType itemTypes, string resultId = null)
        {
            return _client.GetSubItems(viewId, id, itemTypes, resultId);
        }

        /// <summary>
        /// Unlike the other getters, this one traps a specific HTTP outcome and turns it into a
        /// value instead of letting it surface as an exception.
        /// </summary>
        public ViewItemDTO GetItem(int viewId, string id)
        {
            try
            {
                return _client.GetItem(viewId, id);
            }
            catch (ApiException e)
            {
                // 204 is HTTP No Content, so a lookup the base client reports as "no content"
                // comes back as a null ViewItemDTO. Callers therefore have to check for null
                // instead of catching an exception.
                if (e.StatusCode == 204)
                {
                    return null;
                }
                else
                {
                    // A bare throw rethrows the same exception with its original stack trace.
                    // Every other status code propagates, and so does any exception type other
                    // than ApiException, because the catch clause does not match it.
                    throw;
                }
            }
        }

        public ContainerDTO GetContainer(string snapshotId, string applicationViewId = null, string sequenceFilterId = null)
        {
            return _client.GetContainer(snapshotId, applicationViewId, sequenceFilterId);
        }

        public ContainerPartsDTO GetParts(string snapshotId, string applicationViewId = null, string sequenceFilterId = null)
        {
            return _client.GetParts(snapshotId, applicationViewId, sequenceFilterId);
        }

        public string AddAnnotation(string snapshotId, int generation, AnnotationDTO annot)
        {
            return _client.AddAnnotation(snapshotId, generation, annot);
        }

        public CreateAnnotationsResultDTO CreateAnnotations(int viewId, CreateAnnotationsDataDTO data)
        {
            return _client.CreateAnnotations(viewId, data);
        }

        /// <summary>
        /// ToArray enumerates annots once, here and now. A deferred LINQ query runs at this point,
        /// and a null sequence stays null through the null-conditional operator.
        /// </summary>
        public void UpdateAnnotations(string snapshotId, int generation, IEnumerable<AnnotationDTO> annots)
        {
            _client.UpdateAnnotations(snapshotId, generation, annots?.ToArray());
        }

        /// <summary>
        /// The ids are materialized the same way and wrapped with data in a request DTO. Example:
        /// passing a List of two ids yields a new two-element array in Ids; passing null leaves Ids
        /// null.
        /// </summary>
        public void BatchUpdateAnnotations(int viewId, IEnumerable<string> ids, AnnotationUpdateDataDTO data)
        {
            _client.BatchUpdateAnnotations(viewId, new BatchUpdateAnnotationsRequestDTO
            {
                Ids = ids?.ToArray(),
                Data = data
            });
        }

        /// <summary>
        /// ids is forwarded as the enumerable itself without ToArray, so any deferred query is
        /// enumerated by the base client rather than here.
        /// </summary>
        public void DeleteAnnotations(string snapshotId, int generation, IEnumerable<string> ids)
        {
            _client.DeleteAnnotations(snapshotId, generation, ids);
        }

        public void Synchronize(string snapshotId)
        {
            _client.Synchronize(snapshotId);
        }

        public void RenumberNodes(int viewId, IEnumerable<string> nodeIds)
        {
            _client.RenumberNodes(viewId, nodeIds);
        }

        public void UpdatePart(string snapshotId, int generation, PartDTO part)
        {
            _client.UpdatePart(snapshotId, generation, part);
        }

        public void UpdateBookmark(string snapshotId, int generation, BookmarkDTO bookmark)
        {
            _client.UpdateBookmark(snapshotId, generation, bookmark);
        }

        public string AddBookmark(string snapshotId, int generation, string relatedId, NodeRelation relation, BookmarkDTO bookmark)
        {
            return _client.AddBookmark(snapshotId, generation, relatedId, relation, bookmark);
        }

        public ItemResultDTO FindItems(int viewId, FindItemCriteriaDTO criteria)
        {
            return _client.FindItems(viewId, criteria);
        }

        public void RevertNode(string snapshotId, int generation, string nodeId)
        {
            _client.RevertNode(snapshotId, generation, nodeId);
        }

        public void AssignObject(string snapshotId, int generation, string nodeId, string objectId, string nodeTitleExpression)
        {
            _client.AssignObject(snapshotId, generation, nodeId, objectId, nodeTitleExpression);
        }

        /// <summary>
        /// A null parameters argument becomes a new empty dictionary, so the base call always
        /// receives a non-null dictionary. Each such call allocates a fresh one; a caller-supplied
        /// dictionary is passed by reference.
        /// </summary>
        public AutoAssignResultDTO AutoAssignObject(string snapshotId, int generation, string objectId, AutoAssignOperation op, string targetBranchId = null, Dictionary<string, object> parameters = null)
        {
            return _client.AutoAssignObject(snapshotId, generation, objectId, op, targetBranchId, parameters ?? new Dictionary<string, object>());
        }

        public bool IsModified(string snapshotId)
        {
            return _client.IsModified(snapshotId);
        }

        public NodeTocSettingsDTO GetNodeTocSettings(int viewId, string nodeId)
        {
            return _client.GetNodeTocSettings(viewId, nodeId);
        }

        public void UpdateNodeTocSettings(string snapshotId, int generation, string nodeId, NodeTocSettingsDTO settings)
        {
            _client.UpdateNodeTocSettings(snapshotId, generation, nodeId, settings);
        }

        public bool CreateToc(int viewId, string nodeId)
        {
            return _client.CreateToc(viewId, nodeId);
        }

        /// <summary>
        /// The base call returns a response object, and only its Stream property is handed back.
        /// The caller receives the stream alone, not the wrapper around it.
        /// </summary>
        public Stream CreateTocAsStream(int viewId, string nodeId, string options)
        {
            return _client.CreateTocAsStream(viewId, nodeId, options).Stream;
        }

        /// <summary>
        /// The base call takes recursive and saveImmediately before nodeIds. Both flags are bool,
        /// so swapping those two arguments would still compile and silently change the request.
        /// </summary>
        public int ElevateInternalObjects(int viewId, IEnumerable<string> nodeIds, bool recursive, bool saveImmediately = false)
        {
            return _client.ElevateInternalObjects(viewId, recursive, saveImmediately, nodeIds);
        }

        public IEnumerable<ExplorerService.API.Legacy.v1.DocumentDTO> FindDocuments(DocumentCriteriaDTO criteria)
        {
            return _client.FindDocuments(criteria);
        }

        /// <summary>
        /// Same unwrapping as CreateTocAsStream: the report is returned as the Stream property of
        /// the base response.
        /// </summary>
        public Stream CreateReport(int viewId, string name, Dictionary<string, object> parameters)
        {
            return _client.CreateReport(viewId, name, parameters).Stream;
        }

        public void BuildVolumes(int viewId, string nodeId)
        {
            _client.BuildVolumes(viewId, nodeId);
        }

        public IEnumerable<VolumeDTO> GetVolumes(int viewId, IEnumerable<string> volumeIds)
        {
            return _client.GetVolumes(viewId, volumeIds);
        }

        public IEnumerable<string> AddVolumes(int viewId, IEnumerable<PagePointer> pagePointer)
        {
            return _client.AddVolumes(viewId, pagePointer);
        }

        public void DeleteVolumes(int viewId, IEnumerable<string> volumeIds)
        {
            _client.DeleteVolumes(viewId, volumeIds);
        }

        public void UpdateVolumes(int viewId, IEnumerable<VolumeDTO> volumes)
        {
            _client.UpdateVolumes(viewId, volumes);
        }

        public Dictionary<string, StatsDTO> GetStats(int viewId, IEnumerable<string> ids)
        {
            return _client.GetStats(viewId, ids);
        }

        public void ChangeView(int viewId, ViewDescriptorDTO descriptor)
        {
            _client.ChangeView(viewId, descriptor);
        }

        public void Ping(string snapshotId)
        {
            _client.Ping(snapshotId);
        }

        /// <summary>
        /// The queries are copied into an array before the call, and a null sequence stays null.
        /// </summary>
        public IEnumerable<QueryResultDTO> Query(int viewId, IEnumerable<string> querys)
        {
            return _client.Query(viewId, querys?.ToArray());
        }

        /// <summary>
        /// sequence and targets are materialized into a ReplicateRequestDTO, and options moves
        /// ahead of the request in the base call. Example: a sequence of 1, 2, 3 becomes an int
        /// array of length 3; null stays null.
        /// </summary>
        public IEnumerable<ReplicationResultDTO> Replicate(string containerId, IEnumerable<int> sequence, IEnumerable<ReplicationTargetDTO> targets, ReplicationOptions options)
        {
            return _client.Replicate(containerId, options, new ReplicateRequestDTO
            {
                Sequence = sequence?.ToArray(),
                Targets = targets?.ToArray()
            });
        }
        
        public IEnumerable<ProcessingStatusDTO> GetProcessingStatus(IEnumerable<string> itemIDs)
        {
            return _client.GetProcessingStatus(itemIDs);
        }

        /// <summary>
        /// objectIds moves to the end in the base call, after mode, maxResults and viewId.
        /// maxResults and viewId are both int and both default to 0, so their relative order must
        /// be kept; swapping them still compiles. A 0 is forwarded unchanged, and the wrapper gives
        /// it no special meaning.
        /// </summary>
        public IEnumerable<ObjectUsageDTO> GetObjectUsage(IEnumerable<string> objectIds, ObjectUsageMode mode, int maxResults = 0, int viewId = 0)
        {
            return _client.GetObjectUsage(mode, maxResults, viewId, objectIds);
        }

        public ObjectUsageDTO GetSingleObjectUsage(string objectId, int viewId = 0)
        {
            return _client.GetSingleObjectUsage(objectId, viewId);
        }

        public IEnumerable<ApplicationViewDTO> GetApplicationViews()
        {
            return _client.GetApplicationViews();
        }

        /// <summary>
        /// filePropertiesOnly is placed before objectIds in the base call; its default of false is
        /// forwarded as false.
        /// </summary>
        public int UpdateObjectAttributes(string snapshotId, IEnumerable<string> objectIds, bool filePropertiesOnly = false)
        {
            return _client.UpdateObjectAttributes(snapshotId, filePropertiesOnly, objectIds);
        }

        public void MergeItem(string snapshotId, int generation, string itemId, string sourceItemId, ViewDataDTO sourceViewData)
        {
            _client.MergeItem(snapshotId, generation, itemId, sourceItemId, sourceViewData);
        }

        public IEnumerable<HistoryNodeDTO> GetNodeHistory(int viewId, string nodeId, bool full, bool lookAhead = false)
        {
            return _client.GetNodeHistory(viewId, nodeId, full, lookAhead);
        }

        /// <summary>
        /// mode defaults to AllowPartialExecution when omitted. The base call takes state and mode
        /// ahead of the ids array.
        /// </summary>
        public void SetReviewState(string snapshotId, int generation, string[] ids, string state, OperationMode mode = OperationMode.AllowPartialExecution)
        {
            _client.SetReviewState(snapshotId, generation, state, mode, ids);
        }

        public Dictionary<string, HyperlinkTargetDTO> GetHyperlinkTargets(int viewId, string sourceNodeId, string[] targetPaths)
        {
            return _client.GetHyperlinkTargets(viewId, sourceNodeId, targetPaths);
        }

        /// <summary>
        /// The base result is copied into a new array. If the base returns null, the
        /// null-conditional operator makes this return null instead of throwing.
        /// </summary>
        public string[] BranchNode(string snapshotId, int generation, string nodeId, string[] objectIds)
        {
            return _client.BranchNode(snapshotId, generation, nodeId, objectIds)?.ToArray();
        }

        /// <summary>
        /// The base call takes objectId before nodeIds, the reverse of this method's parameter
        /// order.
        /// </summary>
        public string MergeNodes(string snapshotId, int generation, string[] nodeIds, string objectId)
        {
            return _client.MergeNodes(snapshotId, generation, objectId, nodeIds);
        }

        public EnvelopeDTO[] GetEnvelopes(int viewId, bool forEdit = false)
        {
            return _client.GetEnvelopes(viewId, forEdit)?.ToArray();
        }

        public void UpdateEnvelope(int viewId, EnvelopeUpdateDTO update)
        {
            _client.UpdateEnvelope(viewId, update);
        }

        /// <summary>
        /// setKey is declared as object, but only a string survives the as cast; any other value
        /// becomes null before the call. Example: setKey = 5 forwards null, while setKey = "5"
        /// forwards "5".
        /// </summary>
        public NodeAttributeValueDTO[] GetAttributeValueHistory(int viewId, string nodeId, string key, string setTypeName = null, object setKey = null)
        {
            return _client.GetAttributeValueHistory(viewId, nodeId, key, setTypeName, setKey as string)?.ToArray();
        }

        /// <summary>
        /// Returns the base Task directly without awaiting, so no async state machine is created
        /// here. Its result and any failure reach the caller through that same task.
        /// </summary>
        public Task<int> UpdateObjectAttributesAsync(string snapshotId, IEnumerable<string> objectIds, bool filePropertiesOnly = false)
        {
            return _client.UpdateObjectAttributesAsync(snapshotId, filePropertiesOnly, objectIds);
        }

        public Task<Dictionary<string, StatsDTO>> GetStatsAsync(int viewId, IEnumerable<string> ids)
        {
            return _client.GetStatsAsync(viewId, ids);
        }

        /// <summary>
        /// This method must await because it reads the Stream property from the completed response;
        /// a failure of the base task is rethrown at that await.
        /// </summary>
        public async Task<Stream> CreateReportAsync(int viewId, string name, Dictionary<string, object> parameters)
        {
            return (await _client.CreateReportAsync(viewId, name, parameters)).Stream;
        }

        public ExplorerService.API.Legacy.v1.DictionaryResultDTO GetDictionary(int viewId, string key)
        {
            return _client.GetDictionary(viewId, key);
        }

        /// <summary>
        /// Copies the base result into an array, and a null result stays null.
        /// </summary>
        public Ectd4KeywordGroupDto[] GetKeywords(int viewId)
        {
            return _client.GetKeywords(viewId)?.ToArray();
        }

        public void UpdateKeywords(int viewId, Ectd4KeywordUpdateDto[] updates)
        {
            _client.UpdateKeywords(viewId, updates);
        }

        /// <summary>
        /// Maps to the base method named AddReply; data is forwarded as-is and the new reply's
        /// string comes back unchanged.
        /// </summary>
        public string AddNoteReply(string snapshotId, int generation, string noteId, NoteReplyUpdateDto data)
        {
            return _client.AddReply(snapshotId, generation, noteId, data);
        }

        public void DeleteNoteReply(string snapshotId, int generation, string noteId, string replyId)
        {
            _client.DeleteReply(snapshotId, generation, noteId, replyId);
        }

        public NoteReplyDTO GetReply(string snapshotId, int generation, string noteId, string replyId)
        {
            return _client.GetReply(snapshotId, generation, noteId, replyId);
        }

        /// <summary>
        /// Builds a NoteReplyUpdateDto with only Text set, so every other property of that DTO
        /// keeps its default value in the update.
        /// </summary>
        public void UpdateReply(string snapshotId, int generation, string noteId, string replyId, string text)
        {
            _client.UpdateReply(snapshotId, generation, noteId, replyId, new NoteReplyUpdateDto { Text = text });
        }

        public void CopyContent(string snapshotId, int generation, string nodeId, CopyContentRequestDTO request)
        {
            _client.CopyContent(snapshotId, generation, nodeId, request);
        }

        public IEnumerable<RegionalInfoDTO> GetRegionalInfo(int viewId)
        {
            return _client.GetRegionalInfo(viewId);
        }

        /// <summary>
        /// This and the Async methods that follow mirror the synchronous ones. Where no result
        /// needs reshaping, the base Task is returned as-is.
        /// </summary>
        public Task<string> UseAsync(string containerId)
        {
            return _client.UseAsync(containerId);
        }

        public Task DiscardAsync(string snapshotId)
        {
            return _client.DiscardAsync(snapshotId);
        }

        /// <summary>
        /// Same reordering as CreateView: viewId goes before descriptor in the base call.
        /// </summary>
        public Task<ViewDTO> CreateViewAsync(string snapshotId, string partId, ViewDescriptorDTO descriptor, int? viewId = null)
        {
            return _client.CreateViewAsync(snapshotId, partId, viewId, descriptor);
        }

        public Task CloseViewAsync(int viewId)
        {
            return _client.CloseViewAsync(viewId);
        }

        public Task LockAsync(string snapshotId, int generation, string id, LockType type, bool autoRelease)
        {
            return _client.LockAsync(snapshotId, generation, id, type, autoRelease);
        }

        public Task ReleaseAsync(string snapshotId, int generation, string id)
        {
            return _client.ReleaseAsync(snapshotId, generation, id);
        }

        public Task ReleaseAllAsync(string snapshotId)
        {
            return _client.ReleaseAllAsync(snapshotId);
        }

        public Task SaveChangesAsync(string snapshotId)
        {
            return _client.SaveChangesAsync(snapshotId);
        }

        public Task UpdateNodeAsync(string snapshotId, int generation, NodeDTO node)
        {
            return _client.UpdateNodeAsync(snapshotId, generation, node);
        }

        /// <summary>
        /// Same packing as UpdateNodes: ids and update go into a request DTO, with mode ahead of
        /// it.
        /// </summary>
        public Task UpdateNodesAsync(string snapshotId, int generation, string[] ids, NodeUpdateDTO update, OperationMode mode)
        {
            return _client.UpdateNodesAsync(snapshotId, generation, mode, new UpdateNodesRequestDTO
            {
                Ids = ids,
                Update = update
            });
        }

        public Task<string> AddNodeAsync(string snapshotId, int generation, string relatedId, NodeRelation relation, NodeDTO node)
        {
            return _client.AddNodeAsync(snapshotId, generation, relatedId, relation, node);
        }

        public Task MoveItemAsync(string snapshotId, int generation, string id, string relatedId, NodeRelation relation)
        {
            return _client.MoveItemAsync(snapshotId, generation, id, relatedId, relation);
        }

        public Task<string> CopyItemAsync(string snapshotId, int generation, string relatedId, NodeRelation relation, string sourceItemId, ViewDataDTO sourceViewData)
        {
            return _client.CopyItemAsync(snapshotId, generation, relatedId, relation, sourceItemId, sourceViewData);
        }

        public Task DeleteItemAsync(string snapshotId, int generation, string itemId)
        {
            return _client.DeleteItemAsync(snapshotId, generation, itemId);
        }

        public Task DeleteItemsAsync(string snapshotId, int generation, string parentId, ViewItemType itemTypes)
        {
            return _client.DeleteItemsAsync(snapshotId, generation, parentId, itemTypes);
        }

        public Task<AnnotationResultDTO> GetAnnotationsAsync(int viewId, AnnotationSearchCriteriaDTO criteria)
        {
            return _client.GetAnnotationsAsync(viewId, criteria);
        }

        public Task<ItemResultDTO> GetSubItemsAsync(int viewId, string id, ViewItemType itemTypes, string resultId = null)
        {
            return _client.GetSubItemsAsync(viewId, id, itemTypes, resultId);
        }

        /// <summary>
        /// The await has to sit inside the try. If the base task were returned directly, its
        /// ApiException would surface at the caller's await and the 204 case below would never be
        /// caught.
        /// </summary>
        public async Task<ViewItemDTO> GetItemAsync(int viewId, string id)
        {
            try
            {
                return await _client.GetItemAsync(viewId, id);
            }
            catch (ApiException e)
            {
                // As in GetItem, a 204 ApiException yields a task whose result is null, and any
                // other status code faults the returned task with the original exception.
                if (e.StatusCode == 204)
                {
                    return null;
                }
                else
                {
                    throw;
                }
            }
        }

        public Task<ContainerDTO> GetContainerAsync(string snapshotId, string applicationViewId = null, string sequenceFilterId = null)
        {
            return _client.GetContainerAsync(snapshotId, applicationViewId, sequenceFilterId);
        }

        public Task<ContainerPartsDTO> GetPartsAsync(string snapshotId, string applicationViewId = null, string sequenceFilterId = null)
        {
            return _client.GetPartsAsync(snapshotId, applicationViewId, sequenceFilterId);
        }

        public Task<string> AddAnnotationAsync(string snapshotId, int generation, AnnotationDTO annot)
        {
            return _client.AddAnnotationAsync(snapshotId, generation, annot);
        }

        public Task<CreateAnnotationsResultDTO> CreateAnnotationsAsync(int viewId, CreateAnnotationsDataDTO data)
        {
            return _client.CreateAnnotationsAsync(viewId, data);
        }

        public Task UpdateAnnotationsAsync(string snapshotId, int generation, IEnumerable<AnnotationDTO> annots)
        {
            // The ternary behaves the same as the ?. in the synchronous version: null stays null,
            // and anything else is copied into an array once.
            return _client.UpdateAnnotationsAsync(snapshotId, generation, annots != null ? annots.ToArray() : null);
        }

        public Task BatchUpdateAnnotationsAsync(int viewId, IEnumerable<string> ids, AnnotationUpdateDataDTO data)
        {
            return _client.BatchUpdateAnnotationsAsync(viewId, new BatchUpdateAnnotationsRequestDTO
            {
                Ids = ids != null ? ids.ToArray() : null,
                Data = data
            });
        }

        public Task DeleteAnnotationsAsync(string snapshotId, int generation, IEnumerable<string> ids)
        {
            return _client.DeleteAnnotationsAsync(snapshotId, generation, ids);
        }

        public Task SynchronizeAsync(string snapshotId)
        {
            return _client.SynchronizeAsync(snapshotId);
        }

        public Task RenumberNodesAsync(int viewId, IEnumerable<string> nodeIds)
        {
            return _client.RenumberNodesAsync(viewId, nodeIds);
        }

        public Task UpdatePartAsync(string snapshotId, int generation, PartDTO part)
        {
            return _client.UpdatePartAsync(snapshotId, generation, part);
        }

        public Task UpdateBookmarkAsync(string snapshotId, int generation, BookmarkDTO bookmark)
        {
            return _client.UpdateBookmarkAsync(snapshotId, generation, bookmark);
        }

        public Task<string> AddBookmarkAsync(string snapshotId, int generation, string relatedId, NodeRelation relation, BookmarkDTO bookmark)
        {
            return _client.AddBookmarkAsync(snapshotId, generation, relatedId, relation, bookmark);
        }

        public Task<ItemResultDTO> FindItemsAsync(int viewId, FindItemCriteriaDTO criteria)
        {
            return _client.FindItemsAsync(viewId, criteria);
        }

        public Task RevertNodeAsync(string snapshotId, int generation, string nodeId)
        {
            return _client.RevertNodeAsync(snapshotId, generation, nodeId);
        }

        public Task AssignObjectAsync(string snapshotId, int generation, string nodeId, string objectId, string nodeTitleExpression)
        {
            return _client.AssignObjectAsync(snapshotId, generation, nodeId, objectId, nodeTitleExpression);
        }

        /// <summary>
        /// Same null handling as AutoAssignObject: a missing dictionary becomes a fresh empty one
        /// before the base call.
        /// </summary>
        public Task<AutoAssignResultDTO> AutoAssignObjectAsync(string snapshotId, int generation, string objectId, AutoAssignOperation op, string targetBranchId = null, Dictionary<string, object> parameters = null)
        {
            return _client.AutoAssignObjectAsync(snapshotId, generation, objectId, op, targetBranchId, parameters ?? new Dictionary<string, object>());
        }

        public Task<bool> IsModifiedAsync(string snapshotId)
        {
            return _client.IsModifiedAsync(snapshotId);
        }

        public Task<NodeTocSettingsDTO> GetNodeTocSettingsAsync(int viewId, string nodeId)
        {
            return _client.GetNodeTocSettingsAsync(viewId, nodeId);
        }

        public Task UpdateNodeTocSettingsAsync(string snapshotId, int generation, string nodeId, NodeTocSettingsDTO settings)
        {
            return _client.UpdateNodeTocSettingsAsync(snapshotId, generation, nodeId, settings);
        }

        public Task<bool> CreateTocAsync(int viewId, string nodeId)
        {
            return _client.CreateTocAsync(viewId, nodeId);
        }

        /// <summary>
        /// Awaits the base response so that only its Stream is returned; the response object itself
        /// is not exposed.
        /// </summary>
        public async Task<Stream> CreateTocAsStreamAsync(int viewId, string nodeId, string options)
        {
            return (await _client.CreateTocAsStreamAsync(viewId, nodeId, options)).Stream;
        }

        public Task<int> ElevateInternalObjectsAsync(int viewId, IEnumerable<string> nodeIds, bool recursive, bool saveImmediately = false)
        {
            // Same argument order as the synchronous version: recursive and saveImmediately, then
            // nodeIds.
            return _client.ElevateInternalObjectsAsync(viewId, recursive, saveImmediately, nodeIds);
        }

        public Task<IEnumerable<ExplorerService.API.Legacy.v1.DocumentDTO>> FindDocumentsAsync(DocumentCriteriaDTO criteria)
        {
            return _client.FindDocumentsAsync(criteria);
        }

        public Task BuildVolumesAsync(int viewId, string nodeId)
        {
            return _client.BuildVolumesAsync(viewId, nodeId);
        }

        public Task<IEnumerable<VolumeDTO>> GetVolumesAsync(int viewId, IEnumerable<string> volumeIds)
        {
            return _client.GetVolumesAsync(viewId, volumeIds);
        }

        public Task<IEnumerable<string>> AddVolumesAsync(int viewId, IEnumerable<PagePointer> pagePointer)
        {
            return _client.AddVolumesAsync(viewId, pagePointer);
        }

        public Task DeleteVolumesAsync(int viewId, IEnumerable<string> volumeIds)
        {
            return _client.DeleteVolumesAsync(viewId, volumeIds);
        }

        public Task UpdateVolumesAsync(int viewId, IEnumerable<VolumeDTO> volumes)
        {
            return _client.UpdateVolumesAsync(viewId, volumes);
        }

        public Task ChangeViewAsync(int viewId, ViewDescriptorDTO descriptor)
        {
            return _client.ChangeViewAsync(viewId, descriptor);
        }

        public Task PingAsync(string snapshotId)
        {
            return _client.PingAsync(snapshotId);
        }

        public Task<IEnumerable<QueryResultDTO>> QueryAsync(int viewId, IEnumerable<string> querys)
        {
            // The queries are materialized before the base call starts, so later changes to a lazy
            // source do not affect this request.
            return _client.QueryAsync(viewId, querys != null ? querys.ToArray() : null);
        }

        /// <summary>
        /// Builds the same ReplicateRequestDTO as the synchronous Replicate, with options placed
        /// before it in the base call.
        /// </summary>
        public Task<IEnumerable<ReplicationResultDTO>> ReplicateAsync(string containerId, IEnumerable<int> sequence, IEnumerable<ReplicationTargetDTO> targets, ReplicationOptions options)
        {
            return _client.ReplicateAsync(containerId, options, new ReplicateRequestDTO
            {
                Sequence = sequence != null ? sequence.ToArray() : null,
                Targets = targets != null ? targets.ToArray() : null
            });
        }

        public Task<IEnumerable<ProcessingStatusDTO>> GetProcessingStatusAsync(IEnumerable<string> itemIDs)
        {
            return _client.GetProcessingStatusAsync(itemIDs);
        }

        public Task<IEnumerable<ObjectUsageDTO>> GetObjectUsageAsync(IEnumerable<string> objectIds, ObjectUsageMode mode, int maxResults = 0, int viewId = 0)
        {
            // Same reordering as GetObjectUsage, with objectIds last after the two int arguments.
            return _client.GetObjectUsageAsync(mode, maxResults, viewId, objectIds);
        }

        public Task<ObjectUsageDTO> GetSingleObjectUsageAsync(string objectId, int viewId = 0)
        {
            return _client.GetSingleObjectUsageAsync(objectId, viewId);
        }

        public Task<IEnumerable<ApplicationViewDTO>> GetApplicationViewsAsync()
        {
            return _client.GetApplicationViewsAsync();
        }

        public Task MergeItemAsync(string snapshotId, int generation, string itemId, string sourceItemId, ViewDataDTO sourceViewData)
        {
            return _client.MergeItemAsync(snapshotId, generation, itemId, sourceItemId, sourceViewData);
        }

        public Task<IEnumerable<HistoryNodeDTO>> GetNodeHistoryAsync(int viewId, string nodeId, bool full, bool lookAhead = false)
        {
            return _client.GetNodeHistoryAsync(viewId, nodeId, full, lookAhead);
        }

        public Task SetReviewStateAsync(string snapshotId, int generation, string[] ids, string state, OperationMode mode = OperationMode.AllowPartialExecution)
        {
            // Same argument order as SetReviewState, and the same default mode.
            return _client.SetReviewStateAsync(snapshotId, generation, state, mode, ids);
        }

        public Task<Dictionary<string, HyperlinkTargetDTO>> GetHyperlinkTargetsAsync(int viewId, string sourceNodeId, string[] targetPaths)
        {
            return _client.GetHyperlinkTargetsAsync(viewId, sourceNodeId, targetPaths);
        }

        /// <summary>
        /// Awaits the base call before copying into an array. Without the await, the ToArray would
        /// apply to the Task and not to its result.
        /// </summary>
        public async Task<string[]> BranchNodeAsync(string snapshotId, int generation, string nodeId, string[] objectIds)
        {
            return (await _client.BranchNodeAsync(snapshotId, generation, nodeId, objectIds))?.ToArray();
        }

        public Task<string> MergeNodesAsync(string snapshotId, int generation, string[] nodeIds, string objectId)
        {
            return _client.MergeNodesAsync(snapshotId, generation, objectId, nodeIds);
        }

        public async Task<EnvelopeDTO[]> GetEnvelopesAsync(int viewId, bool forEdit = false)
        {
            return (await _client.GetEnvelopesAsync(viewId, forEdit))?.ToArray();
        }

        public Task UpdateEnvelopeAsync(int viewId, EnvelopeUpdateDTO update)
        {
            return _client.UpdateEnvelopeAsync(viewId, update);
        }

        public async Task<NodeAttributeValueDTO[]> GetAttributeValueHistoryAsync(int viewId, string nodeId, string key, string setTypeName = null, object setKey = null)
        {
            // Same cast as the synchronous version: a non-string setKey is forwarded as null.
            return (await _client.GetAttributeValueHistoryAsync(viewId, nodeId, key, setTypeName, setKey as string))?.ToArray();
        }

        public Task<ExplorerService.API.Legacy.v1.DictionaryResultDTO> GetDictionaryAsync(int viewId, string key)
        {
            return _client.GetDictionaryAsync(viewId, key);
        }

        public async Task<Ectd4KeywordGroupDto[]> GetKeywordsAsync(int viewId)
        {
            // A null result stays null after the await, and any other result becomes a new array.
            return (await _client.GetKeywordsAsync(viewId))?.ToArray();
        }

        public Task UpdateKeywordsAsync(int viewId, Ectd4KeywordUpdateDto[] updates)
        {
            return _client.UpdateKeywordsAsync(viewId, updates);
        }

        public Task<string> AddNoteReplyAsync(string snapshotId, int generation, string noteId, NoteReplyUpdateDto data)
        {
            // Forwards to AddReplyAsync; the reply data goes through unchanged.
            return _client.AddReplyAsync(snapshotId, generation, noteId, data);
        }

        public Task DeleteNoteReplyAsync(string snapshotId, int generation, string noteId, string replyId)
        {
            return _client.DeleteReplyAsync(snapshotId, generation, noteId, replyId);
        }

        public Task<NoteReplyDTO> GetReplyAsync(string snapshotId, int generation, string noteId, string replyId)
        {
            return _client.GetReplyAsync(snapshotId, generation, noteId, replyId);
        }

        public Task UpdateReplyAsync(string snapshotId, int generation, string noteId, string replyId, string text)
        {
            // Wraps text in a new NoteReplyUpdateDto exactly as UpdateReply does.
            return _client.UpdateReplyAsync(snapshotId, generation, noteId, replyId, new NoteReplyUpdateDto { Text = text });
        }

        public Task CopyContentAsync(string snapshotId, int generation, string nodeId, CopyContentRequestDTO request)
        {
            return _client.CopyContentAsync(snapshotId, generation, nodeId, request);
        }

        public Task<IEnumerable<RegionalInfoDTO>> GetRegionalInfoAsync(int viewId)
        {
            return _client.GetRegionalInfoAsync(viewId);
        }

        /// <summary>
        /// From here on, calls go to _io. The PoolTypeDto argument selects the pool kind for the
        /// base call and is passed through without checks.
        /// </summary>
        public IEnumerable<PoolDTO> GetPools(PoolTypeDto type)
        {
            return _io.GetPools(type);
        }

        /// <summary>
        /// relativePath and filterPattern are forwarded verbatim; no path normalization or pattern
        /// validation happens in this wrapper.
        /// </summary>
        public IEnumerable<string> GetFolders(PoolTypeDto type, string poolName, string relativePath, string filterPattern)
        {
            return _io.GetFolders(type, poolName, relativePath, filterPattern);
        }

        public IEnumerable<string> GetFiles(PoolTypeDto type, string poolName, string relativePath, string filterPattern)
        {
            return _io.GetFiles(type, poolName, relativePath, filterPattern);
        }

        /// <summary>
        /// Both sequences are materialized into a GetImportLocationsRequestDTO, and each null stays
        /// null independently. Example: relativePaths with two entries and delimitToPools null
        /// gives a two-element RelativePaths and a null DelimitToPools.
        /// </summary>
        public IEnumerable<LocationDTO> GetImportLocations(IEnumerable<string> relativePaths, IEnumerable<string> delimitToPools)
        {
            return _io.GetImportLocations(new GetImportLocationsRequestDTO
            {
                DelimitToPools = delimitToPools != null ? delimitToPools.ToArray() : null,
                RelativePaths = relativePaths != null ? relativePaths.ToArray() : null
            });
        }

        public IEnumerable<IndexFileDTO> GetImportLocationInfo(string poolName, string relativePath, bool calculateMD5)
        {
            return _io.GetImportLocationInfo(poolName, relativePath, calculateMD5);
        }

        /// <summary>
        /// Returns only the Stream of the base response, as the report and TOC calls do.
        /// </summary>
        public Stream GetImportDebugPackage(string poolName, string relativePath)
        {
            return _io.GetImportDebugPackage(poolName, relativePath).Stream;
        }

        public IEnumerable<SubmissionImportPreviewDTO> GetSubmissionImportPreview(string poolName, IEnumerable<string> indexFiles)
        {
            return _io.GetSubmissionImportPreview(poolName, indexFiles);
        }

        public string ImportSubmissions(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions)
        {
            return _io.ImportSubmissions(poolName, containerId, submissions);
        }

        /// <summary>
        /// Builds the publish request from the separate arguments. Both int sequences are copied
        /// into arrays, and a null sequence or comparison sequence is left null.
        /// </summary>
        public string Publish(PoolTypeDto poolTypeDto, string poolName, string applicationName, string containerId, IEnumerable<int> sequence, IEnumerable<int> compareToSequence, PublishingFormatDTO format)
        {
            var publishRequestDTO = new PublishRequestDTO {
                ApplicationName = applicationName,
                CompareToSequence = compareToSequence?.ToArray(),
                ContainerId = containerId,
                Format = format,
                PoolName = poolName,
                PoolTypeDto = poolTypeDto,
                Sequence = sequence?.ToArray()
            };
            return _io.Publish(publishRequestDTO);
        }

        /// <summary>
        /// Forwards mode before regionals to the base call. This method has no Async counterpart in
        /// this class.
        /// </summary>
        public PublishingLicenseResultDTO IsPublishingLicensed(string folderID, string format, string[] regionals, PublisherModeDTO mode)
        {
            return _io.IsPublishingLicensed(folderID, format, mode, regionals);
        }

        public IEnumerable<string> GetExchangePackageNames(string poolName, bool validOnly)
        {
            return _io.GetExchangePackageNames(poolName, validOnly);
        }

        public IEnumerable<ExchangeApplicationInfoDTO> GetExchangeExportPreview(IEnumerable<string> folderIds)
        {
            return _io.GetExchangeExportPreview(folderIds);
        }

        public IEnumerable<ExchangeApplicationInfoDTO> GetExchangeImportPreview(string poolName, string packageName)
        {
            return _io.GetExchangeImportPreview(poolName, packageName);
        }

        /// <summary>
        /// The base call takes recursive before folderIds, which reverses the last two parameters
        /// here.
        /// </summary>
        public string ExchangeExport(string poolName, string packageName, IEnumerable<string> folderIds, bool recursive)
        {
            return _io.ExchangeExport(poolName, packageName, recursive, folderIds);
        }

        public string ExchangeImport(string poolName, string packageName)
        {
            return _io.ExchangeImport(poolName, packageName);
        }

        public Task<IEnumerable<PoolDTO>> GetPoolsAsync(PoolTypeDto type)
        {
            return _io.GetPoolsAsync(type);
        }

        public Task<IEnumerable<string>> GetFoldersAsync(PoolTypeDto type, string poolName, string relativePath, string filterPattern)
        {
            return _io.GetFoldersAsync(type, poolName, relativePath, filterPattern);
        }

        public Task<IEnumerable<string>> GetFilesAsync(PoolTypeDto type, string poolName, string relativePath, string filterPattern)
        {
            return _io.GetFilesAsync(type, poolName, relativePath, filterPattern);
        }

        /// <summary>
        /// Builds the request DTO in a local first, then passes it in; the materialization is the
        /// same as in GetImportLocations.
        /// </summary>
        public Task<IEnumerable<LocationDTO>> GetImportLocationsAsync(IEnumerable<string> relativePaths, IEnumerable<string> delimitToPools)
        {

            var data = new GetImportLocationsRequestDTO
            {
                RelativePaths = relativePaths != null ? relativePaths.ToArray() : null,
                DelimitToPools = delimitToPools != null ? delimitToPools.ToArray() : null
            };
            return _io.GetImportLocationsAsync(data);
        }

        public Task<IEnumerable<IndexFileDTO>> GetImportLocationInfoAsync(string poolName, string relativePath, bool calculateMD5)
        {
            return _io.GetImportLocationInfoAsync(poolName, relativePath, calculateMD5);
        }

        /// <summary>
        /// Awaits the base response to take its Stream; any failure of the base task is rethrown at
        /// that await.
        /// </summary>
        public async Task<Stream> GetImportDebugPackageAsync(string poolName, string relativePath)
        {
            return (await _io.GetImportDebugPackageAsync(poolName, relativePath)).Stream;
        }

        public Task<IEnumerable<SubmissionImportPreviewDTO>> GetSubmissionImportPreviewAsync(string poolName, IEnumerable<string> indexFiles)
        {
            return _io.GetSubmissionImportPreviewAsync(poolName, indexFiles);
        }

        public Task<string> ImportSubmissionsAsync(string poolName, string containerId, IEnumerable<ImportSubmissionDTO> submissions)
        {
            return _io.ImportSubmissionsAsync(poolName, containerId, submissions);
        }

        /// <summary>
        /// Same request as Publish. The pool type parameter is named poolType here but fills the
        /// same PoolTypeDto property.
        /// </summary>
        public Task<string> PublishAsync(PoolTypeDto poolType, string poolName, string applicationName, string containerId, IEnumerable<int> sequence, IEnumerable<int> compareToSequence, PublishingFormatDTO format)
        {
            var publishRequestDTO = new PublishRequestDTO {
                ApplicationName = applicationName,
                CompareToSequence = compareToSequence != null ? compareToSequence.ToArray() : null,
                ContainerId = containerId,
                Format = format,
                PoolName = poolName,
                PoolTypeDto = poolType,
                Sequence = sequence != null ? sequence.ToArray() : null
            };
            return _io.PublishAsync(publishRequestDTO);
        }

        public Task<IEnumerable<string>> GetExchangePackageNamesAsync(string poolName, bool validOnly)
        {
            return _io.GetExchangePackageNamesAsync(poolName, validOnly);
        }

        public Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeExportPreviewAsync(IEnumerable<string> folderIds)
        {
            return _io.GetExchangeExportPreviewAsync(folderIds);
        }

        public Task<IEnumerable<ExchangeApplicationInfoDTO>> GetExchangeImportPreviewAsync(string poolName, string packageName)
        {
            return _io.GetExchangeImportPreviewAsync(poolName, packageName);
        }

        public Task<string> ExchangeExportAsync(string poolName, string packageName, IEnumerable<string> folderIds, bool recursive)
        {
            // Same reordering as ExchangeExport: recursive goes ahead of folderIds.
            return _io.ExchangeExportAsync(poolName, packageName, recursive, folderIds);
        }

        public Task<string> ExchangeImportAsync(string poolName, string packageName)
        {
            return _io.ExchangeImportAsync(poolName, packageName);
        }

        /// <summary>
        /// From here on, calls go to _admin. None of these methods take arguments, and each returns
        /// the base result unchanged.
        /// </summary>
        public IEnumerable<SubmissionFormatDTO> GetAllSubmissionFormats()
        {
            return _admin.GetAllSubmissionFormats();
        }

        public IEnumerable<ExplorerService.API.Legacy.v1.AttributeTypeDTO> GetAllNodeAttributeTypes()
        {
            return _admin.GetAllNodeAttributeTypes();
        }

        /// <summary>
        /// Async form of the format lookup; the base Task is returned without awaiting.
        /// </summary>
        public Task<IEnumerable<SubmissionFormatDTO>> GetAllSubmissionFormatsAsync()
        {
            return _admin.GetAllSubmissionFormatsAsync();
        }

        public Task<IEnumerable<ExplorerService.API.Legacy.v1.AttributeTypeDTO>> GetAllNodeAttributeTypesAsync()
        {
            return _admin.GetAllNodeAttributeTypesAsync();
        }
    }
}

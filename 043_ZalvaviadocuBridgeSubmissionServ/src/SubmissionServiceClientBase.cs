/*
 * Turns each operation of ISubmissionServiceClientBase into one HTTP request to the submission
 * endpoints through the shared ApiRequest helper. Every operation has three overloads: a
 * token-less async one forwarding CancellationToken.None, a token-taking async one that builds the
 * request, and a blocking one that runs the token-taking overload via Task.Run. Scalar arguments
 * become alternating name/value pairs in an object array for the query, and at most one argument
 * is sent as the JSON body when the boolean flag is true. Operations with no result use the
 * non-generic ApiRequest.SendAsync, those with a typed answer use SendAsync<T>, and file answers
 * use SendFileAsync. Most mutating calls take snapshotId and generation, while many reads and
 * view-level calls take an int? viewId; the class stores none of these and needs the caller to
 * supply them on every call.
 */
namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
    using System = global::System;

    /// <summary>
    /// Implements ISubmissionServiceClientBase over the caller's HttpClient (its BaseAddress, default headers
    /// and lifetime apply). Routes, relative to the BaseAddress (query: scalar arguments; body: JSON;
    /// answer: JSON of the result, "file" = raw bytes, void = 200/204 with no body):
    /// <code>
    /// POST api/submission/Use  query: containerId  body: -  answer: string
    /// POST api/submission/Discard  query: snapshotId  body: -  answer: void
    /// POST api/submission/CreateView  query: snapshotId, partId, viewId  body: ViewDescriptorDTO  answer: ViewDTO
    /// POST api/submission/CloseView  query: viewId  body: -  answer: void
    /// POST api/submission/Lock  query: snapshotId, generation, id, type, autoRelease  body: -  answer: void
    /// POST api/submission/Release  query: snapshotId, generation, id  body: -  answer: void
    /// POST api/submission/ReleaseAll  query: snapshotId  body: -  answer: void
    /// POST api/submission/SaveChanges  query: snapshotId  body: -  answer: void
    /// POST api/submission/UpdateNode  query: snapshotId, generation  body: NodeDTO  answer: void
    /// POST api/submission/UpdateNodes  query: snapshotId, generation, mode  body: UpdateNodesRequestDTO  answer: void
    /// POST api/submission/AddNode  query: snapshotId, generation, relatedId, relation  body: NodeDTO  answer: string
    /// POST api/submission/MoveItem  query: snapshotId, generation, id, relatedId, relation  body: -  answer: void
    /// POST api/submission/CopyItem  query: snapshotId, generation, relatedId, relation, sourceItemId  body: ViewDataDTO  answer: string
    /// POST api/submission/DeleteItem  query: snapshotId, generation, itemId  body: -  answer: void
    /// POST api/submission/DeleteItems  query: snapshotId, generation, parentId, itemTypes  body: -  answer: void
    /// POST api/submission/GetAnnotations  query: viewId  body: AnnotationSearchCriteriaDTO  answer: AnnotationResultDTO
    /// GET  api/submission/GetSubItems  query: viewId, id, itemTypes, resultId  body: -  answer: ItemResultDTO
    /// GET  api/submission/GetItem  query: viewId, id  body: -  answer: ViewItemDTO
    /// GET  api/submission/GetContainer  query: snapshotId, applicationViewId, sequenceFilterId  body: -  answer: ContainerDTO
    /// GET  api/submission/GetParts  query: snapshotId, applicationViewId, sequenceFilterId  body: -  answer: ContainerPartsDTO
    /// POST api/submission/AddAnnotation  query: snapshotId, generation  body: AnnotationDTO  answer: string
    /// POST api/submission/CreateAnnotations  query: viewId  body: CreateAnnotationsDataDTO  answer: CreateAnnotationsResultDTO
    /// POST api/submission/UpdateAnnotations  query: snapshotId, generation  body: IEnumerable{AnnotationDTO}  answer: void
    /// POST api/submission/BatchUpdateAnnotations  query: viewId  body: BatchUpdateAnnotationsRequestDTO  answer: void
    /// POST api/submission/DeleteAnnotations  query: snapshotId, generation  body: IEnumerable{string}  answer: void
    /// POST api/submission/CopyContent  query: snapshotId, generation, nodeId  body: CopyContentRequestDTO  answer: void
    /// POST api/submission/Synchronize  query: snapshotId  body: -  answer: void
    /// POST api/submission/RenumberNodes  query: viewId  body: IEnumerable{string}  answer: void
    /// POST api/submission/UpdatePart  query: snapshotId, generation  body: PartDTO  answer: void
    /// POST api/submission/UpdateBookmark  query: snapshotId, generation  body: BookmarkDTO  answer: void
    /// POST api/submission/AddBookmark  query: snapshotId, generation, relatedId, relation  body: BookmarkDTO  answer: string
    /// POST api/submission/FindItems  query: viewId  body: FindItemCriteriaDTO  answer: ItemResultDTO
    /// POST api/submission/RevertNode  query: snapshotId, generation, nodeId  body: -  answer: void
    /// POST api/submission/AssignObject  query: snapshotId, generation, nodeId, objectId, nodeTitleExpression  body: -  answer: void
    /// POST api/submission/AutoAssignObject  query: snapshotId, generation, objectId, op, targetBranchId  body: Dictionary{string, object}  answer: AutoAssignResultDTO
    /// GET  api/submission/IsModified  query: snapshotId  body: -  answer: bool
    /// GET  api/submission/GetEnvelopes  query: viewId, forEdit  body: -  answer: IEnumerable{EnvelopeDTO}
    /// POST api/submission/UpdateEnvelope  query: viewId  body: EnvelopeUpdateDTO  answer: void
    /// GET  api/submission/GetAttributeValueHistory  query: viewId, nodeId, key, setTypeName, setKey  body: -  answer: IEnumerable{NodeAttributeValueDTO}
    /// GET  api/submission/GetNodeTocSettings  query: viewId, nodeId  body: -  answer: NodeTocSettingsDTO
    /// POST api/submission/UpdateNodeTocSettings  query: snapshotId, generation, nodeId  body: NodeTocSettingsDTO  answer: void
    /// POST api/submission/CreateToc  query: viewId, nodeId  body: -  answer: bool
    /// POST api/submission/CreateTocAsStream  query: viewId, nodeId, options  body: -  answer: file
    /// POST api/submission/ElevateInternalObjects  query: viewId, recursive, saveImmediately  body: IEnumerable{string}  answer: int
    /// POST api/submission/FindDocuments  query: -  body: DocumentCriteriaDTO  answer: IEnumerable{DocumentDTO}
    /// POST api/submission/CreateReport  query: viewId, name  body: Dictionary{string, object}  answer: file
    /// POST api/submission/BuildVolumes  query: viewId, nodeId  body: -  answer: void
    /// POST api/submission/GetVolumes  query: viewId  body: IEnumerable{string}  answer: IEnumerable{VolumeDTO}
    /// POST api/submission/AddVolumes  query: viewId  body: IEnumerable{PagePointer}  answer: IEnumerable{string}
    /// POST api/submission/DeleteVolumes  query: viewId  body: IEnumerable{string}  answer: void
    /// POST api/submission/UpdateVolumes  query: viewId  body: IEnumerable{VolumeDTO}  answer: void
    /// POST api/submission/GetStats  query: viewId  body: IEnumerable{string}  answer: Dictionary{string, StatsDTO}
    /// POST api/submission/ChangeView  query: viewId  body: ViewDescriptorDTO  answer: void
    /// GET  api/submission/Ping  query: snapshotId  body: -  answer: void
    /// POST api/submission/Query  query: viewId  body: IEnumerable{string}  answer: IEnumerable{QueryResultDTO}
    /// POST api/submission/Replicate  query: containerId, options  body: ReplicateRequestDTO  answer: IEnumerable{ReplicationResultDTO}
    /// POST api/submission/GetProcessingStatus  query: -  body: IEnumerable{string}  answer: IEnumerable{ProcessingStatusDTO}
    /// POST api/submission/GetObjectUsage  query: mode, maxResults, viewId  body: IEnumerable{string}  answer: IEnumerable{ObjectUsageDTO}
    /// GET  api/submission/GetSingleObjectUsage  query: objectId, viewId  body: -  answer: ObjectUsageDTO
    /// GET  api/submission/GetApplicationViews  query: -  body: -  answer: IEnumerable{ApplicationViewDTO}
    /// POST api/submission/UpdateObjectAttributes  query: snapshotId, filePropertiesOnly  body: IEnumerable{string}  answer: int
    /// POST api/submission/MergeItem  query: snapshotId, generation, itemId, sourceItemId  body: ViewDataDTO  answer: void
    /// GET  api/submission/GetNodeHistory  query: viewId, nodeId, full, lookAhead  body: -  answer: IEnumerable{HistoryNodeDTO}
    /// POST api/submission/SetReviewState  query: snapshotId, generation, state, mode  body: IEnumerable{string}  answer: void
    /// POST api/submission/GetHyperlinkTargets  query: viewId, sourceNodeId  body: IEnumerable{string}  answer: Dictionary{string, HyperlinkTargetDTO}
    /// POST api/submission/BranchNode  query: snapshotId, generation, nodeId  body: IEnumerable{string}  answer: IEnumerable{string}
    /// POST api/submission/MergeNodes  query: snapshotId, generation, objectId  body: IEnumerable{string}  answer: string
    /// GET  api/submission/GetDictionary  query: viewId, key  body: -  answer: DictionaryResultDTO
    /// GET  api/submission/GetKeywords  query: viewId  body: -  answer: IEnumerable{Ectd4KeywordGroupDto}
    /// POST api/submission/UpdateKeywords  query: viewId  body: IEnumerable{Ectd4KeywordUpdateDto}  answer: void
    /// POST api/submission/AddReply  query: snapshotId, generation, noteId  body: NoteReplyUpdateDto  answer: string
    /// POST api/submission/DeleteReply  query: snapshotId, generation, noteId, replyId  body: -  answer: void
    /// POST api/submission/UpdateReply  query: snapshotId, generation, noteId, replyId  body: NoteReplyUpdateDto  answer: void
    /// GET  api/submission/GetReply  query: snapshotId, generation, noteId, replyId  body: -  answer: NoteReplyDTO
    /// GET  api/submission/GetRegionalInfo  query: viewId  body: -  answer: IEnumerable{RegionalInfoDTO}
    /// </code>
    /// </summary>
    public partial class SubmissionServiceClientBase : ISubmissionServiceClientBase
    {
        /// <summary>
        /// The only field; every request of this instance goes through this one HttpClient, so its
        /// BaseAddress decides which server all these routes resolve against.
        /// </summary>
        private readonly System.Net.Http.HttpClient _httpClient;

        /// <summary>
        /// The client reference is stored as given, with no null check or copy, and the class never
        /// replaces it.
        /// </summary>
        public SubmissionServiceClientBase(System.Net.Http.HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public System.Threading.Tasks.Task<string> UseAsync(string containerId)
        {
            // Forwards with CancellationToken.None, which every token-less overload in this class
            // does, so these calls run until the server answers or the HttpClient's own timeout
            // fires.
            return UseAsync(containerId, System.Threading.CancellationToken.None);
        }

        public string Use(string containerId)
        {
            // Blocking wrapper: Task.Run puts the awaited call on a pool thread with no
            // SynchronizationContext, so a caller blocked on a UI or legacy ASP.NET thread does
            // not deadlock, and GetAwaiter().GetResult() rethrows the original exception
            // unwrapped.
            return System.Threading.Tasks.Task.Run(async () => await UseAsync(containerId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> UseAsync(string containerId, System.Threading.CancellationToken cancellationToken)
        {
            // POST carrying only the containerId query pair and no body; the answer is read as a
            // string.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submission/Use", new object[] { "containerId", containerId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task DiscardAsync(string snapshotId)
        {
            return DiscardAsync(snapshotId, System.Threading.CancellationToken.None);
        }

        public void Discard(string snapshotId)
        {
            // For a method with no result GetResult() returns nothing, so this call only blocks
            // until the request finishes and passes on any exception.
            System.Threading.Tasks.Task.Run(async () => await DiscardAsync(snapshotId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task DiscardAsync(string snapshotId, System.Threading.CancellationToken cancellationToken)
        {
            // Uses the non-generic SendAsync, which yields a plain Task; no answer body is read,
            // so success is just the task finishing without an exception.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/Discard", new object[] { "snapshotId", snapshotId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDTO> CreateViewAsync(string snapshotId, string partId, int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor)
        {
            return CreateViewAsync(snapshotId, partId, viewId, descriptor, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDTO CreateView(string snapshotId, string partId, int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor)
        {
            // Blocks a pool-thread run of CreateViewAsync and returns the ViewDTO it produces.
            return System.Threading.Tasks.Task.Run(async () => await CreateViewAsync(snapshotId, partId, viewId, descriptor, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDTO> CreateViewAsync(string snapshotId, string partId, int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor, System.Threading.CancellationToken cancellationToken)
        {
            // snapshotId, partId and the nullable viewId go in the query while the
            // ViewDescriptorDTO is the JSON body; this is one of the few calls that takes
            // snapshotId and viewId together.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDTO>(_httpClient, "POST", "api/submission/CreateView", new object[] { "snapshotId", snapshotId, "partId", partId, "viewId", viewId }, true, descriptor, cancellationToken);
        }

        public System.Threading.Tasks.Task CloseViewAsync(int? viewId)
        {
            return CloseViewAsync(viewId, System.Threading.CancellationToken.None);
        }

        public void CloseView(int? viewId)
        {
            System.Threading.Tasks.Task.Run(async () => await CloseViewAsync(viewId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task CloseViewAsync(int? viewId, System.Threading.CancellationToken cancellationToken)
        {
            // Takes only the view ID, so closing a view needs no snapshot or generation; it is a
            // POST even though nothing is sent in the body.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/CloseView", new object[] { "viewId", viewId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task LockAsync(string snapshotId, int? generation, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.LockType? type, bool? autoRelease)
        {
            return LockAsync(snapshotId, generation, id, type, autoRelease, System.Threading.CancellationToken.None);
        }

        public void Lock(string snapshotId, int? generation, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.LockType? type, bool? autoRelease)
        {
            // Blocks until the lock request completes; an error answer comes back as the exception
            // rethrown by GetResult().
            System.Threading.Tasks.Task.Run(async () => await LockAsync(snapshotId, generation, id, type, autoRelease, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task LockAsync(string snapshotId, int? generation, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.LockType? type, bool? autoRelease, System.Threading.CancellationToken cancellationToken)
        {
            // Five query pairs in the order snapshotId, generation, id, type, autoRelease; type is
            // a nullable LockType and autoRelease a nullable bool, both forwarded without
            // defaults.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/Lock", new object[] { "snapshotId", snapshotId, "generation", generation, "id", id, "type", type, "autoRelease", autoRelease }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task ReleaseAsync(string snapshotId, int? generation, string id)
        {
            return ReleaseAsync(snapshotId, generation, id, System.Threading.CancellationToken.None);
        }

        public void Release(string snapshotId, int? generation, string id)
        {
            System.Threading.Tasks.Task.Run(async () => await ReleaseAsync(snapshotId, generation, id, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task ReleaseAsync(string snapshotId, int? generation, string id, System.Threading.CancellationToken cancellationToken)
        {
            // Sends the same first three pairs as LockAsync, without type or autoRelease, so an ID
            // used for a lock can be passed straight back here.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/Release", new object[] { "snapshotId", snapshotId, "generation", generation, "id", id }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task ReleaseAllAsync(string snapshotId)
        {
            return ReleaseAllAsync(snapshotId, System.Threading.CancellationToken.None);
        }

        public void ReleaseAll(string snapshotId)
        {
            System.Threading.Tasks.Task.Run(async () => await ReleaseAllAsync(snapshotId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task ReleaseAllAsync(string snapshotId, System.Threading.CancellationToken cancellationToken)
        {
            // Takes only snapshotId, with no generation or item ID, unlike ReleaseAsync.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/ReleaseAll", new object[] { "snapshotId", snapshotId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task SaveChangesAsync(string snapshotId)
        {
            return SaveChangesAsync(snapshotId, System.Threading.CancellationToken.None);
        }

        public void SaveChanges(string snapshotId)
        {
            System.Threading.Tasks.Task.Run(async () => await SaveChangesAsync(snapshotId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task SaveChangesAsync(string snapshotId, System.Threading.CancellationToken cancellationToken)
        {
            // Like Discard and Synchronize, this is a body-less POST keyed by snapshotId alone,
            // with no result read.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/SaveChanges", new object[] { "snapshotId", snapshotId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateNodeAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node)
        {
            return UpdateNodeAsync(snapshotId, generation, node, System.Threading.CancellationToken.None);
        }

        public void UpdateNode(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateNodeAsync(snapshotId, generation, node, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateNodeAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node, System.Threading.CancellationToken cancellationToken)
        {
            // The snapshotId and generation pairs go in the query and the whole NodeDTO is the
            // JSON body; nothing is returned.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/UpdateNode", new object[] { "snapshotId", snapshotId, "generation", generation }, true, node, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateNodesAsync(string snapshotId, int? generation, OperationMode? mode, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.UpdateNodesRequestDTO request)
        {
            return UpdateNodesAsync(snapshotId, generation, mode, request, System.Threading.CancellationToken.None);
        }

        public void UpdateNodes(string snapshotId, int? generation, OperationMode? mode, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.UpdateNodesRequestDTO request)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateNodesAsync(snapshotId, generation, mode, request, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateNodesAsync(string snapshotId, int? generation, OperationMode? mode, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.UpdateNodesRequestDTO request, System.Threading.CancellationToken cancellationToken)
        {
            // Adds the nullable OperationMode as a third query pair; the UpdateNodesRequestDTO
            // carries the rest in the body.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/UpdateNodes", new object[] { "snapshotId", snapshotId, "generation", generation, "mode", mode }, true, request, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> AddNodeAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node)
        {
            return AddNodeAsync(snapshotId, generation, relatedId, relation, node, System.Threading.CancellationToken.None);
        }

        public string AddNode(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node)
        {
            // Blocks and returns the string answer of AddNodeAsync.
            return System.Threading.Tasks.Task.Run(async () => await AddNodeAsync(snapshotId, generation, relatedId, relation, node, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> AddNodeAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node, System.Threading.CancellationToken cancellationToken)
        {
            // Four query pairs, with relatedId and the nullable NodeRelation placing the new node
            // against another one, plus the NodeDTO as the body; the answer is read as a string.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submission/AddNode", new object[] { "snapshotId", snapshotId, "generation", generation, "relatedId", relatedId, "relation", relation }, true, node, cancellationToken);
        }

        public System.Threading.Tasks.Task MoveItemAsync(string snapshotId, int? generation, string id, string relatedId, NodeRelation? relation)
        {
            return MoveItemAsync(snapshotId, generation, id, relatedId, relation, System.Threading.CancellationToken.None);
        }

        public void MoveItem(string snapshotId, int? generation, string id, string relatedId, NodeRelation? relation)
        {
            System.Threading.Tasks.Task.Run(async () => await MoveItemAsync(snapshotId, generation, id, relatedId, relation, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task MoveItemAsync(string snapshotId, int? generation, string id, string relatedId, NodeRelation? relation, System.Threading.CancellationToken cancellationToken)
        {
            // Takes the same placing pair as AddNodeAsync, relatedId and relation, but sends no
            // body, since only the ID of the moved item is needed.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/MoveItem", new object[] { "snapshotId", snapshotId, "generation", generation, "id", id, "relatedId", relatedId, "relation", relation }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> CopyItemAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData)
        {
            return CopyItemAsync(snapshotId, generation, relatedId, relation, sourceItemId, sourceViewData, System.Threading.CancellationToken.None);
        }

        public string CopyItem(string snapshotId, int? generation, string relatedId, NodeRelation? relation, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData)
        {
            return System.Threading.Tasks.Task.Run(async () => await CopyItemAsync(snapshotId, generation, relatedId, relation, sourceItemId, sourceViewData, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> CopyItemAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData, System.Threading.CancellationToken cancellationToken)
        {
            // Five query pairs, where sourceItemId names what is copied, and the ViewDataDTO of
            // the source as the body; the answer is read as a string.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submission/CopyItem", new object[] { "snapshotId", snapshotId, "generation", generation, "relatedId", relatedId, "relation", relation, "sourceItemId", sourceItemId }, true, sourceViewData, cancellationToken);
        }

        public System.Threading.Tasks.Task DeleteItemAsync(string snapshotId, int? generation, string itemId)
        {
            return DeleteItemAsync(snapshotId, generation, itemId, System.Threading.CancellationToken.None);
        }

        public void DeleteItem(string snapshotId, int? generation, string itemId)
        {
            System.Threading.Tasks.Task.Run(async () => await DeleteItemAsync(snapshotId, generation, itemId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task DeleteItemAsync(string snapshotId, int? generation, string itemId, System.Threading.CancellationToken cancellationToken)
        {
            // Body-less POST naming one item by itemId alongside snapshotId and generation.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/DeleteItem", new object[] { "snapshotId", snapshotId, "generation", generation, "itemId", itemId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task DeleteItemsAsync(string snapshotId, int? generation, string parentId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes)
        {
            return DeleteItemsAsync(snapshotId, generation, parentId, itemTypes, System.Threading.CancellationToken.None);
        }

        public void DeleteItems(string snapshotId, int? generation, string parentId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes)
        {
            System.Threading.Tasks.Task.Run(async () => await DeleteItemsAsync(snapshotId, generation, parentId, itemTypes, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task DeleteItemsAsync(string snapshotId, int? generation, string parentId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes, System.Threading.CancellationToken cancellationToken)
        {
            // Sends parentId and the nullable ViewItemType filter instead of a list of IDs, so the
            // items to delete are chosen by the server from these two values.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/DeleteItems", new object[] { "snapshotId", snapshotId, "generation", generation, "parentId", parentId, "itemTypes", itemTypes }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationResultDTO> GetAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationSearchCriteriaDTO criteria)
        {
            return GetAnnotationsAsync(viewId, criteria, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationResultDTO GetAnnotations(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationSearchCriteriaDTO criteria)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetAnnotationsAsync(viewId, criteria, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationResultDTO> GetAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationSearchCriteriaDTO criteria, System.Threading.CancellationToken cancellationToken)
        {
            // A read sent as POST because the AnnotationSearchCriteriaDTO travels as the body;
            // only viewId is in the query.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationResultDTO>(_httpClient, "POST", "api/submission/GetAnnotations", new object[] { "viewId", viewId }, true, criteria, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO> GetSubItemsAsync(int? viewId, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes, string resultId)
        {
            return GetSubItemsAsync(viewId, id, itemTypes, resultId, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO GetSubItems(int? viewId, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes, string resultId)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetSubItemsAsync(viewId, id, itemTypes, resultId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO> GetSubItemsAsync(int? viewId, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes, string resultId, System.Threading.CancellationToken cancellationToken)
        {
            // GET with four query pairs; resultId is passed as given together with the
            // ViewItemType filter, and the answer is read into an ItemResultDTO.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO>(_httpClient, "GET", "api/submission/GetSubItems", new object[] { "viewId", viewId, "id", id, "itemTypes", itemTypes, "resultId", resultId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemDTO> GetItemAsync(int? viewId, string id)
        {
            return GetItemAsync(viewId, id, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemDTO GetItem(int? viewId, string id)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetItemAsync(viewId, id, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemDTO> GetItemAsync(int? viewId, string id, System.Threading.CancellationToken cancellationToken)
        {
            // GET keyed by the view and a single item ID, returning one ViewItemDTO.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemDTO>(_httpClient, "GET", "api/submission/GetItem", new object[] { "viewId", viewId, "id", id }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerDTO> GetContainerAsync(string snapshotId, string applicationViewId, string sequenceFilterId)
        {
            return GetContainerAsync(snapshotId, applicationViewId, sequenceFilterId, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerDTO GetContainer(string snapshotId, string applicationViewId, string sequenceFilterId)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetContainerAsync(snapshotId, applicationViewId, sequenceFilterId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerDTO> GetContainerAsync(string snapshotId, string applicationViewId, string sequenceFilterId, System.Threading.CancellationToken cancellationToken)
        {
            // GET keyed by snapshotId rather than viewId, with two further string query values
            // that are forwarded unchanged.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerDTO>(_httpClient, "GET", "api/submission/GetContainer", new object[] { "snapshotId", snapshotId, "applicationViewId", applicationViewId, "sequenceFilterId", sequenceFilterId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerPartsDTO> GetPartsAsync(string snapshotId, string applicationViewId, string sequenceFilterId)
        {
            return GetPartsAsync(snapshotId, applicationViewId, sequenceFilterId, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerPartsDTO GetParts(string snapshotId, string applicationViewId, string sequenceFilterId)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetPartsAsync(snapshotId, applicationViewId, sequenceFilterId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerPartsDTO> GetPartsAsync(string snapshotId, string applicationViewId, string sequenceFilterId, System.Threading.CancellationToken cancellationToken)
        {
            // Sends the same three query pairs as GetContainerAsync and differs only in the route
            // and in reading a ContainerPartsDTO.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerPartsDTO>(_httpClient, "GET", "api/submission/GetParts", new object[] { "snapshotId", snapshotId, "applicationViewId", applicationViewId, "sequenceFilterId", sequenceFilterId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> AddAnnotationAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO annot)
        {
            return AddAnnotationAsync(snapshotId, generation, annot, System.Threading.CancellationToken.None);
        }

        public string AddAnnotation(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO annot)
        {
            // Blocks and returns the string that AddAnnotationAsync produces.
            return System.Threading.Tasks.Task.Run(async () => await AddAnnotationAsync(snapshotId, generation, annot, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> AddAnnotationAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO annot, System.Threading.CancellationToken cancellationToken)
        {
            // snapshotId and generation in the query and one AnnotationDTO as the body; the answer
            // is read as a string.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submission/AddAnnotation", new object[] { "snapshotId", snapshotId, "generation", generation }, true, annot, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsResultDTO> CreateAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsDataDTO data)
        {
            return CreateAnnotationsAsync(viewId, data, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsResultDTO CreateAnnotations(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsDataDTO data)
        {
            return System.Threading.Tasks.Task.Run(async () => await CreateAnnotationsAsync(viewId, data, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsResultDTO> CreateAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsDataDTO data, System.Threading.CancellationToken cancellationToken)
        {
            // Keyed by viewId instead of snapshotId and generation; the CreateAnnotationsDataDTO
            // is the body and a CreateAnnotationsResultDTO is read back.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsResultDTO>(_httpClient, "POST", "api/submission/CreateAnnotations", new object[] { "viewId", viewId }, true, data, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateAnnotationsAsync(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO> annots)
        {
            return UpdateAnnotationsAsync(snapshotId, generation, annots, System.Threading.CancellationToken.None);
        }

        public void UpdateAnnotations(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO> annots)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateAnnotationsAsync(snapshotId, generation, annots, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateAnnotationsAsync(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO> annots, System.Threading.CancellationToken cancellationToken)
        {
            // The body is the whole annotation collection, serialized as one JSON array, and no
            // result is read.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/UpdateAnnotations", new object[] { "snapshotId", snapshotId, "generation", generation }, true, annots, cancellationToken);
        }

        public System.Threading.Tasks.Task BatchUpdateAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BatchUpdateAnnotationsRequestDTO request)
        {
            return BatchUpdateAnnotationsAsync(viewId, request, System.Threading.CancellationToken.None);
        }

        public void BatchUpdateAnnotations(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BatchUpdateAnnotationsRequestDTO request)
        {
            System.Threading.Tasks.Task.Run(async () => await BatchUpdateAnnotationsAsync(viewId, request, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task BatchUpdateAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BatchUpdateAnnotationsRequestDTO request, System.Threading.CancellationToken cancellationToken)
        {
            // Keyed by viewId like CreateAnnotations, with the BatchUpdateAnnotationsRequestDTO as
            // the body and no result.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/BatchUpdateAnnotations", new object[] { "viewId", viewId }, true, request, cancellationToken);
        }

        public System.Threading.Tasks.Task DeleteAnnotationsAsync(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<string> ids)
        {
            return DeleteAnnotationsAsync(snapshotId, generation, ids, System.Threading.CancellationToken.None);
        }

        public void DeleteAnnotations(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<string> ids)
        {
            System.Threading.Tasks.Task.Run(async () => await DeleteAnnotationsAsync(snapshotId, generation, ids, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task DeleteAnnotationsAsync(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken)
        {
            // The annotation IDs go as a JSON array in the body rather than as query values, so
            // the list length does not affect the query string.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/DeleteAnnotations", new object[] { "snapshotId", snapshotId, "generation", generation }, true, ids, cancellationToken);
        }

        public System.Threading.Tasks.Task CopyContentAsync(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CopyContentRequestDTO request)
        {
            return CopyContentAsync(snapshotId, generation, nodeId, request, System.Threading.CancellationToken.None);
        }

        public void CopyContent(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CopyContentRequestDTO request)
        {
            System.Threading.Tasks.Task.Run(async () => await CopyContentAsync(snapshotId, generation, nodeId, request, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task CopyContentAsync(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CopyContentRequestDTO request, System.Threading.CancellationToken cancellationToken)
        {
            // Three query pairs, nodeId naming the target, and the CopyContentRequestDTO as the
            // body; nothing is returned.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/CopyContent", new object[] { "snapshotId", snapshotId, "generation", generation, "nodeId", nodeId }, true, request, cancellationToken);
        }

        public System.Threading.Tasks.Task SynchronizeAsync(string snapshotId)
        {
            return SynchronizeAsync(snapshotId, System.Threading.CancellationToken.None);
        }

        public void Synchronize(string snapshotId)
        {
            System.Threading.Tasks.Task.Run(async () => await SynchronizeAsync(snapshotId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task SynchronizeAsync(string snapshotId, System.Threading.CancellationToken cancellationToken)
        {
            // Body-less POST keyed by snapshotId alone.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/Synchronize", new object[] { "snapshotId", snapshotId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task RenumberNodesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> nodeIds)
        {
            return RenumberNodesAsync(viewId, nodeIds, System.Threading.CancellationToken.None);
        }

        public void RenumberNodes(int? viewId, System.Collections.Generic.IEnumerable<string> nodeIds)
        {
            System.Threading.Tasks.Task.Run(async () => await RenumberNodesAsync(viewId, nodeIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task RenumberNodesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> nodeIds, System.Threading.CancellationToken cancellationToken)
        {
            // viewId in the query, the node ID list as the body; nothing is read back.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/RenumberNodes", new object[] { "viewId", viewId }, true, nodeIds, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdatePartAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PartDTO part)
        {
            return UpdatePartAsync(snapshotId, generation, part, System.Threading.CancellationToken.None);
        }

        public void UpdatePart(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PartDTO part)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdatePartAsync(snapshotId, generation, part, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdatePartAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PartDTO part, System.Threading.CancellationToken cancellationToken)
        {
            // Same pattern as UpdateNode and UpdateBookmark: snapshotId and generation in the
            // query, the PartDTO as the body.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/UpdatePart", new object[] { "snapshotId", snapshotId, "generation", generation }, true, part, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateBookmarkAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark)
        {
            return UpdateBookmarkAsync(snapshotId, generation, bookmark, System.Threading.CancellationToken.None);
        }

        public void UpdateBookmark(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateBookmarkAsync(snapshotId, generation, bookmark, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateBookmarkAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark, System.Threading.CancellationToken cancellationToken)
        {
            // Sends the BookmarkDTO as the body with the usual snapshotId and generation pairs.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/UpdateBookmark", new object[] { "snapshotId", snapshotId, "generation", generation }, true, bookmark, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> AddBookmarkAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark)
        {
            return AddBookmarkAsync(snapshotId, generation, relatedId, relation, bookmark, System.Threading.CancellationToken.None);
        }

        public string AddBookmark(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark)
        {
            return System.Threading.Tasks.Task.Run(async () => await AddBookmarkAsync(snapshotId, generation, relatedId, relation, bookmark, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> AddBookmarkAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark, System.Threading.CancellationToken cancellationToken)
        {
            // Mirrors AddNodeAsync with a BookmarkDTO as the body: relatedId and relation in the
            // query, a string answer.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submission/AddBookmark", new object[] { "snapshotId", snapshotId, "generation", generation, "relatedId", relatedId, "relation", relation }, true, bookmark, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO> FindItemsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.FindItemCriteriaDTO criteria)
        {
            return FindItemsAsync(viewId, criteria, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO FindItems(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.FindItemCriteriaDTO criteria)
        {
            return System.Threading.Tasks.Task.Run(async () => await FindItemsAsync(viewId, criteria, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO> FindItemsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.FindItemCriteriaDTO criteria, System.Threading.CancellationToken cancellationToken)
        {
            // A search sent as POST so the FindItemCriteriaDTO can be the body; the answer type is
            // the same ItemResultDTO that GetSubItems returns.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO>(_httpClient, "POST", "api/submission/FindItems", new object[] { "viewId", viewId }, true, criteria, cancellationToken);
        }

        public System.Threading.Tasks.Task RevertNodeAsync(string snapshotId, int? generation, string nodeId)
        {
            return RevertNodeAsync(snapshotId, generation, nodeId, System.Threading.CancellationToken.None);
        }

        public void RevertNode(string snapshotId, int? generation, string nodeId)
        {
            System.Threading.Tasks.Task.Run(async () => await RevertNodeAsync(snapshotId, generation, nodeId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task RevertNodeAsync(string snapshotId, int? generation, string nodeId, System.Threading.CancellationToken cancellationToken)
        {
            // Body-less POST naming one node; no result is read.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/RevertNode", new object[] { "snapshotId", snapshotId, "generation", generation, "nodeId", nodeId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task AssignObjectAsync(string snapshotId, int? generation, string nodeId, string objectId, string nodeTitleExpression)
        {
            return AssignObjectAsync(snapshotId, generation, nodeId, objectId, nodeTitleExpression, System.Threading.CancellationToken.None);
        }

        public void AssignObject(string snapshotId, int? generation, string nodeId, string objectId, string nodeTitleExpression)
        {
            System.Threading.Tasks.Task.Run(async () => await AssignObjectAsync(snapshotId, generation, nodeId, objectId, nodeTitleExpression, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task AssignObjectAsync(string snapshotId, int? generation, string nodeId, string objectId, string nodeTitleExpression, System.Threading.CancellationToken cancellationToken)
        {
            // Five query pairs and no body, so nodeTitleExpression travels in the query string as
            // given.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/AssignObject", new object[] { "snapshotId", snapshotId, "generation", generation, "nodeId", nodeId, "objectId", objectId, "nodeTitleExpression", nodeTitleExpression }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO> AutoAssignObjectAsync(string snapshotId, int? generation, string objectId, AutoAssignOperation? op, string targetBranchId, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            return AutoAssignObjectAsync(snapshotId, generation, objectId, op, targetBranchId, parameters, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO AutoAssignObject(string snapshotId, int? generation, string objectId, AutoAssignOperation? op, string targetBranchId, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            return System.Threading.Tasks.Task.Run(async () => await AutoAssignObjectAsync(snapshotId, generation, objectId, op, targetBranchId, parameters, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO> AutoAssignObjectAsync(string snapshotId, int? generation, string objectId, AutoAssignOperation? op, string targetBranchId, System.Collections.Generic.Dictionary<string, object> parameters, System.Threading.CancellationToken cancellationToken)
        {
            // The parameters dictionary is serialized as the JSON body, so its object values must
            // be JSON-serializable; objectId, the nullable op and targetBranchId go with
            // snapshotId and generation in the query.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO>(_httpClient, "POST", "api/submission/AutoAssignObject", new object[] { "snapshotId", snapshotId, "generation", generation, "objectId", objectId, "op", op, "targetBranchId", targetBranchId }, true, parameters, cancellationToken);
        }

        public System.Threading.Tasks.Task<bool> IsModifiedAsync(string snapshotId)
        {
            return IsModifiedAsync(snapshotId, System.Threading.CancellationToken.None);
        }

        public bool IsModified(string snapshotId)
        {
            // Blocks and returns the bool that IsModifiedAsync reads from the answer.
            return System.Threading.Tasks.Task.Run(async () => await IsModifiedAsync(snapshotId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> IsModifiedAsync(string snapshotId, System.Threading.CancellationToken cancellationToken)
        {
            // GET with only snapshotId, reading the answer as a bool.
            return ApiRequest.SendAsync<bool>(_httpClient, "GET", "api/submission/IsModified", new object[] { "snapshotId", snapshotId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeDTO>> GetEnvelopesAsync(int? viewId, bool? forEdit)
        {
            return GetEnvelopesAsync(viewId, forEdit, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeDTO> GetEnvelopes(int? viewId, bool? forEdit)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetEnvelopesAsync(viewId, forEdit, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeDTO>> GetEnvelopesAsync(int? viewId, bool? forEdit, System.Threading.CancellationToken cancellationToken)
        {
            // GET with the view ID and the nullable forEdit flag, reading a list of EnvelopeDTO.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeDTO>>(_httpClient, "GET", "api/submission/GetEnvelopes", new object[] { "viewId", viewId, "forEdit", forEdit }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateEnvelopeAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeUpdateDTO update)
        {
            return UpdateEnvelopeAsync(viewId, update, System.Threading.CancellationToken.None);
        }

        public void UpdateEnvelope(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeUpdateDTO update)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateEnvelopeAsync(viewId, update, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateEnvelopeAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeUpdateDTO update, System.Threading.CancellationToken cancellationToken)
        {
            // viewId in the query and the EnvelopeUpdateDTO as the body, with no result.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/UpdateEnvelope", new object[] { "viewId", viewId }, true, update, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeAttributeValueDTO>> GetAttributeValueHistoryAsync(int? viewId, string nodeId, string key, string setTypeName, string setKey)
        {
            return GetAttributeValueHistoryAsync(viewId, nodeId, key, setTypeName, setKey, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeAttributeValueDTO> GetAttributeValueHistory(int? viewId, string nodeId, string key, string setTypeName, string setKey)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetAttributeValueHistoryAsync(viewId, nodeId, key, setTypeName, setKey, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeAttributeValueDTO>> GetAttributeValueHistoryAsync(int? viewId, string nodeId, string key, string setTypeName, string setKey, System.Threading.CancellationToken cancellationToken)
        {
            // GET with five query pairs in the order viewId, nodeId, key, setTypeName, setKey, all
            // forwarded unchanged.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeAttributeValueDTO>>(_httpClient, "GET", "api/submission/GetAttributeValueHistory", new object[] { "viewId", viewId, "nodeId", nodeId, "key", key, "setTypeName", setTypeName, "setKey", setKey }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO> GetNodeTocSettingsAsync(int? viewId, string nodeId)
        {
            return GetNodeTocSettingsAsync(viewId, nodeId, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO GetNodeTocSettings(int? viewId, string nodeId)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetNodeTocSettingsAsync(viewId, nodeId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO> GetNodeTocSettingsAsync(int? viewId, string nodeId, System.Threading.CancellationToken cancellationToken)
        {
            // GET keyed by viewId and nodeId; the NodeTocSettingsDTO it reads is the same type
            // UpdateNodeTocSettingsAsync sends.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO>(_httpClient, "GET", "api/submission/GetNodeTocSettings", new object[] { "viewId", viewId, "nodeId", nodeId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateNodeTocSettingsAsync(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO settings)
        {
            return UpdateNodeTocSettingsAsync(snapshotId, generation, nodeId, settings, System.Threading.CancellationToken.None);
        }

        public void UpdateNodeTocSettings(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO settings)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateNodeTocSettingsAsync(snapshotId, generation, nodeId, settings, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateNodeTocSettingsAsync(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO settings, System.Threading.CancellationToken cancellationToken)
        {
            // Unlike the getter, it is keyed by snapshotId and generation plus nodeId, with the
            // settings as the body.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/UpdateNodeTocSettings", new object[] { "snapshotId", snapshotId, "generation", generation, "nodeId", nodeId }, true, settings, cancellationToken);
        }

        public System.Threading.Tasks.Task<bool> CreateTocAsync(int? viewId, string nodeId)
        {
            return CreateTocAsync(viewId, nodeId, System.Threading.CancellationToken.None);
        }

        public bool CreateToc(int? viewId, string nodeId)
        {
            return System.Threading.Tasks.Task.Run(async () => await CreateTocAsync(viewId, nodeId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> CreateTocAsync(int? viewId, string nodeId, System.Threading.CancellationToken cancellationToken)
        {
            // Body-less POST returning a bool read from the answer.
            return ApiRequest.SendAsync<bool>(_httpClient, "POST", "api/submission/CreateToc", new object[] { "viewId", viewId, "nodeId", nodeId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<FileResponse> CreateTocAsStreamAsync(int? viewId, string nodeId, string options)
        {
            return CreateTocAsStreamAsync(viewId, nodeId, options, System.Threading.CancellationToken.None);
        }

        public FileResponse CreateTocAsStream(int? viewId, string nodeId, string options)
        {
            return System.Threading.Tasks.Task.Run(async () => await CreateTocAsStreamAsync(viewId, nodeId, options, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<FileResponse> CreateTocAsStreamAsync(int? viewId, string nodeId, string options, System.Threading.CancellationToken cancellationToken)
        {
            // Uses SendFileAsync, so the answer is returned as a FileResponse of raw bytes;
            // options is a plain string query value.
            return ApiRequest.SendFileAsync(_httpClient, "POST", "api/submission/CreateTocAsStream", new object[] { "viewId", viewId, "nodeId", nodeId, "options", options }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<int> ElevateInternalObjectsAsync(int? viewId, bool? recursive, bool? saveImmediately, System.Collections.Generic.IEnumerable<string> nodeIds)
        {
            return ElevateInternalObjectsAsync(viewId, recursive, saveImmediately, nodeIds, System.Threading.CancellationToken.None);
        }

        public int ElevateInternalObjects(int? viewId, bool? recursive, bool? saveImmediately, System.Collections.Generic.IEnumerable<string> nodeIds)
        {
            return System.Threading.Tasks.Task.Run(async () => await ElevateInternalObjectsAsync(viewId, recursive, saveImmediately, nodeIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<int> ElevateInternalObjectsAsync(int? viewId, bool? recursive, bool? saveImmediately, System.Collections.Generic.IEnumerable<string> nodeIds, System.Threading.CancellationToken cancellationToken)
        {
            // viewId and two nullable bools in the query, the node IDs as the body; the answer is
            // read as an int.
            return ApiRequest.SendAsync<int>(_httpClient, "POST", "api/submission/ElevateInternalObjects", new object[] { "viewId", viewId, "recursive", recursive, "saveImmediately", saveImmediately }, true, nodeIds, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO>> FindDocumentsAsync(Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.DocumentCriteriaDTO criteria)
        {
            return FindDocumentsAsync(criteria, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO> FindDocuments(Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.DocumentCriteriaDTO criteria)
        {
            return System.Threading.Tasks.Task.Run(async () => await FindDocumentsAsync(criteria, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO>> FindDocumentsAsync(Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.DocumentCriteriaDTO criteria, System.Threading.CancellationToken cancellationToken)
        {
            // No query array at all; the DocumentCriteriaDTO is the whole body, and the answer is
            // read into the Explorer service's DocumentDTO type, not a submission type.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO>>(_httpClient, "POST", "api/submission/FindDocuments", null, true, criteria, cancellationToken);
        }

        public System.Threading.Tasks.Task<FileResponse> CreateReportAsync(int? viewId, string name, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            return CreateReportAsync(viewId, name, parameters, System.Threading.CancellationToken.None);
        }

        public FileResponse CreateReport(int? viewId, string name, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            // Blocks and returns the FileResponse from CreateReportAsync.
            return System.Threading.Tasks.Task.Run(async () => await CreateReportAsync(viewId, name, parameters, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<FileResponse> CreateReportAsync(int? viewId, string name, System.Collections.Generic.Dictionary<string, object> parameters, System.Threading.CancellationToken cancellationToken)
        {
            // The only call in this class that both sends a JSON body and reads a file answer: the
            // parameters dictionary is the body and the result comes back through SendFileAsync.
            return ApiRequest.SendFileAsync(_httpClient, "POST", "api/submission/CreateReport", new object[] { "viewId", viewId, "name", name }, true, parameters, cancellationToken);
        }

        public System.Threading.Tasks.Task BuildVolumesAsync(int? viewId, string nodeId)
        {
            return BuildVolumesAsync(viewId, nodeId, System.Threading.CancellationToken.None);
        }

        public void BuildVolumes(int? viewId, string nodeId)
        {
            System.Threading.Tasks.Task.Run(async () => await BuildVolumesAsync(viewId, nodeId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task BuildVolumesAsync(int? viewId, string nodeId, System.Threading.CancellationToken cancellationToken)
        {
            // Body-less POST keyed by viewId and nodeId; no result is read.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/BuildVolumes", new object[] { "viewId", viewId, "nodeId", nodeId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO>> GetVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds)
        {
            return GetVolumesAsync(viewId, volumeIds, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO> GetVolumes(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetVolumesAsync(viewId, volumeIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO>> GetVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds, System.Threading.CancellationToken cancellationToken)
        {
            // A read sent as POST so the volume ID list can be the body.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO>>(_httpClient, "POST", "api/submission/GetVolumes", new object[] { "viewId", viewId }, true, volumeIds, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> AddVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PagePointer> pagePointer)
        {
            return AddVolumesAsync(viewId, pagePointer, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<string> AddVolumes(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PagePointer> pagePointer)
        {
            return System.Threading.Tasks.Task.Run(async () => await AddVolumesAsync(viewId, pagePointer, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> AddVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PagePointer> pagePointer, System.Threading.CancellationToken cancellationToken)
        {
            // The body is the PagePointer collection and the answer is read as a list of strings.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<string>>(_httpClient, "POST", "api/submission/AddVolumes", new object[] { "viewId", viewId }, true, pagePointer, cancellationToken);
        }

        public System.Threading.Tasks.Task DeleteVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds)
        {
            return DeleteVolumesAsync(viewId, volumeIds, System.Threading.CancellationToken.None);
        }

        public void DeleteVolumes(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds)
        {
            System.Threading.Tasks.Task.Run(async () => await DeleteVolumesAsync(viewId, volumeIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task DeleteVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds, System.Threading.CancellationToken cancellationToken)
        {
            // The volume IDs go as the body, as in GetVolumes; nothing is returned.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/DeleteVolumes", new object[] { "viewId", viewId }, true, volumeIds, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO> volumes)
        {
            return UpdateVolumesAsync(viewId, volumes, System.Threading.CancellationToken.None);
        }

        public void UpdateVolumes(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO> volumes)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateVolumesAsync(viewId, volumes, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO> volumes, System.Threading.CancellationToken cancellationToken)
        {
            // Sends the full VolumeDTO collection as the body, the same element type
            // GetVolumesAsync reads.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/UpdateVolumes", new object[] { "viewId", viewId }, true, volumes, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.StatsDTO>> GetStatsAsync(int? viewId, System.Collections.Generic.IEnumerable<string> ids)
        {
            return GetStatsAsync(viewId, ids, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.StatsDTO> GetStats(int? viewId, System.Collections.Generic.IEnumerable<string> ids)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetStatsAsync(viewId, ids, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.StatsDTO>> GetStatsAsync(int? viewId, System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken)
        {
            // The answer is read into a Dictionary keyed by string; the ID list goes as the body.
            return ApiRequest.SendAsync<System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.StatsDTO>>(_httpClient, "POST", "api/submission/GetStats", new object[] { "viewId", viewId }, true, ids, cancellationToken);
        }

        public System.Threading.Tasks.Task ChangeViewAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor)
        {
            return ChangeViewAsync(viewId, descriptor, System.Threading.CancellationToken.None);
        }

        public void ChangeView(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor)
        {
            System.Threading.Tasks.Task.Run(async () => await ChangeViewAsync(viewId, descriptor, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task ChangeViewAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor, System.Threading.CancellationToken cancellationToken)
        {
            // Sends the same ViewDescriptorDTO type that CreateView takes, but for an existing
            // viewId and with no result.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/ChangeView", new object[] { "viewId", viewId }, true, descriptor, cancellationToken);
        }

        public System.Threading.Tasks.Task PingAsync(string snapshotId)
        {
            return PingAsync(snapshotId, System.Threading.CancellationToken.None);
        }

        public void Ping(string snapshotId)
        {
            // Blocks until the GET finishes; only a failed request surfaces, as the exception
            // rethrown by GetResult().
            System.Threading.Tasks.Task.Run(async () => await PingAsync(snapshotId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task PingAsync(string snapshotId, System.Threading.CancellationToken cancellationToken)
        {
            // One of the few GET requests with no result; only the snapshotId query pair is sent.
            return ApiRequest.SendAsync(_httpClient, "GET", "api/submission/Ping", new object[] { "snapshotId", snapshotId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.QueryResultDTO>> QueryAsync(int? viewId, System.Collections.Generic.IEnumerable<string> querys)
        {
            return QueryAsync(viewId, querys, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.QueryResultDTO> Query(int? viewId, System.Collections.Generic.IEnumerable<string> querys)
        {
            return System.Threading.Tasks.Task.Run(async () => await QueryAsync(viewId, querys, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.QueryResultDTO>> QueryAsync(int? viewId, System.Collections.Generic.IEnumerable<string> querys, System.Threading.CancellationToken cancellationToken)
        {
            // viewId in the query and the query strings as a JSON array in the body; the answer is
            // a QueryResultDTO list.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.QueryResultDTO>>(_httpClient, "POST", "api/submission/Query", new object[] { "viewId", viewId }, true, querys, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationResultDTO>> ReplicateAsync(string containerId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationOptions? options, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicateRequestDTO request)
        {
            return ReplicateAsync(containerId, options, request, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationResultDTO> Replicate(string containerId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationOptions? options, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicateRequestDTO request)
        {
            return System.Threading.Tasks.Task.Run(async () => await ReplicateAsync(containerId, options, request, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationResultDTO>> ReplicateAsync(string containerId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationOptions? options, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicateRequestDTO request, System.Threading.CancellationToken cancellationToken)
        {
            // containerId and the nullable ReplicationOptions go in the query, the
            // ReplicateRequestDTO in the body.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationResultDTO>>(_httpClient, "POST", "api/submission/Replicate", new object[] { "containerId", containerId, "options", options }, true, request, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ProcessingStatusDTO>> GetProcessingStatusAsync(System.Collections.Generic.IEnumerable<string> itemIDs)
        {
            return GetProcessingStatusAsync(itemIDs, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ProcessingStatusDTO> GetProcessingStatus(System.Collections.Generic.IEnumerable<string> itemIDs)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetProcessingStatusAsync(itemIDs, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ProcessingStatusDTO>> GetProcessingStatusAsync(System.Collections.Generic.IEnumerable<string> itemIDs, System.Threading.CancellationToken cancellationToken)
        {
            // The item ID list is the only input, sent as the body with a null query array.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ProcessingStatusDTO>>(_httpClient, "POST", "api/submission/GetProcessingStatus", null, true, itemIDs, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO>> GetObjectUsageAsync(ObjectUsageMode? mode, int? maxResults, int? viewId, System.Collections.Generic.IEnumerable<string> objectIds)
        {
            return GetObjectUsageAsync(mode, maxResults, viewId, objectIds, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO> GetObjectUsage(ObjectUsageMode? mode, int? maxResults, int? viewId, System.Collections.Generic.IEnumerable<string> objectIds)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetObjectUsageAsync(mode, maxResults, viewId, objectIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO>> GetObjectUsageAsync(ObjectUsageMode? mode, int? maxResults, int? viewId, System.Collections.Generic.IEnumerable<string> objectIds, System.Threading.CancellationToken cancellationToken)
        {
            // Query pairs in the order mode, maxResults, viewId, with the object IDs as the body;
            // all three scalars are nullable and forwarded without defaults.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO>>(_httpClient, "POST", "api/submission/GetObjectUsage", new object[] { "mode", mode, "maxResults", maxResults, "viewId", viewId }, true, objectIds, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO> GetSingleObjectUsageAsync(string objectId, int? viewId)
        {
            return GetSingleObjectUsageAsync(objectId, viewId, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO GetSingleObjectUsage(string objectId, int? viewId)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetSingleObjectUsageAsync(objectId, viewId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO> GetSingleObjectUsageAsync(string objectId, int? viewId, System.Threading.CancellationToken cancellationToken)
        {
            // GET form of GetObjectUsage for one object; objectId comes before viewId in the
            // query.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO>(_httpClient, "GET", "api/submission/GetSingleObjectUsage", new object[] { "objectId", objectId, "viewId", viewId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ApplicationViewDTO>> GetApplicationViewsAsync()
        {
            return GetApplicationViewsAsync(System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ApplicationViewDTO> GetApplicationViews()
        {
            // Takes no arguments, so the wrapper only forwards CancellationToken.None before
            // blocking.
            return System.Threading.Tasks.Task.Run(async () => await GetApplicationViewsAsync(System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ApplicationViewDTO>> GetApplicationViewsAsync(System.Threading.CancellationToken cancellationToken)
        {
            // No query and no body; the GET is just the route.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ApplicationViewDTO>>(_httpClient, "GET", "api/submission/GetApplicationViews", null, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<int> UpdateObjectAttributesAsync(string snapshotId, bool? filePropertiesOnly, System.Collections.Generic.IEnumerable<string> objectIds)
        {
            return UpdateObjectAttributesAsync(snapshotId, filePropertiesOnly, objectIds, System.Threading.CancellationToken.None);
        }

        public int UpdateObjectAttributes(string snapshotId, bool? filePropertiesOnly, System.Collections.Generic.IEnumerable<string> objectIds)
        {
            return System.Threading.Tasks.Task.Run(async () => await UpdateObjectAttributesAsync(snapshotId, filePropertiesOnly, objectIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<int> UpdateObjectAttributesAsync(string snapshotId, bool? filePropertiesOnly, System.Collections.Generic.IEnumerable<string> objectIds, System.Threading.CancellationToken cancellationToken)
        {
            // snapshotId and a nullable bool in the query, object IDs in the body, and an int read
            // back.
            return ApiRequest.SendAsync<int>(_httpClient, "POST", "api/submission/UpdateObjectAttributes", new object[] { "snapshotId", snapshotId, "filePropertiesOnly", filePropertiesOnly }, true, objectIds, cancellationToken);
        }

        public System.Threading.Tasks.Task MergeItemAsync(string snapshotId, int? generation, string itemId, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData)
        {
            return MergeItemAsync(snapshotId, generation, itemId, sourceItemId, sourceViewData, System.Threading.CancellationToken.None);
        }

        public void MergeItem(string snapshotId, int? generation, string itemId, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData)
        {
            System.Threading.Tasks.Task.Run(async () => await MergeItemAsync(snapshotId, generation, itemId, sourceItemId, sourceViewData, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task MergeItemAsync(string snapshotId, int? generation, string itemId, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData, System.Threading.CancellationToken cancellationToken)
        {
            // Like CopyItemAsync it sends a ViewDataDTO body and sourceItemId, but names the
            // target by itemId and reads no result.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/MergeItem", new object[] { "snapshotId", snapshotId, "generation", generation, "itemId", itemId, "sourceItemId", sourceItemId }, true, sourceViewData, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HistoryNodeDTO>> GetNodeHistoryAsync(int? viewId, string nodeId, bool? full, bool? lookAhead)
        {
            return GetNodeHistoryAsync(viewId, nodeId, full, lookAhead, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HistoryNodeDTO> GetNodeHistory(int? viewId, string nodeId, bool? full, bool? lookAhead)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetNodeHistoryAsync(viewId, nodeId, full, lookAhead, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HistoryNodeDTO>> GetNodeHistoryAsync(int? viewId, string nodeId, bool? full, bool? lookAhead, System.Threading.CancellationToken cancellationToken)
        {
            // GET with viewId, nodeId and two nullable bools, reading a HistoryNodeDTO list.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HistoryNodeDTO>>(_httpClient, "GET", "api/submission/GetNodeHistory", new object[] { "viewId", viewId, "nodeId", nodeId, "full", full, "lookAhead", lookAhead }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task SetReviewStateAsync(string snapshotId, int? generation, string state, OperationMode? mode, System.Collections.Generic.IEnumerable<string> ids)
        {
            return SetReviewStateAsync(snapshotId, generation, state, mode, ids, System.Threading.CancellationToken.None);
        }

        public void SetReviewState(string snapshotId, int? generation, string state, OperationMode? mode, System.Collections.Generic.IEnumerable<string> ids)
        {
            System.Threading.Tasks.Task.Run(async () => await SetReviewStateAsync(snapshotId, generation, state, mode, ids, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task SetReviewStateAsync(string snapshotId, int? generation, string state, OperationMode? mode, System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken)
        {
            // state is a plain string and mode a nullable OperationMode, both query values; the
            // IDs go as the body.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/SetReviewState", new object[] { "snapshotId", snapshotId, "generation", generation, "state", state, "mode", mode }, true, ids, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HyperlinkTargetDTO>> GetHyperlinkTargetsAsync(int? viewId, string sourceNodeId, System.Collections.Generic.IEnumerable<string> targetPaths)
        {
            return GetHyperlinkTargetsAsync(viewId, sourceNodeId, targetPaths, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HyperlinkTargetDTO> GetHyperlinkTargets(int? viewId, string sourceNodeId, System.Collections.Generic.IEnumerable<string> targetPaths)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetHyperlinkTargetsAsync(viewId, sourceNodeId, targetPaths, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HyperlinkTargetDTO>> GetHyperlinkTargetsAsync(int? viewId, string sourceNodeId, System.Collections.Generic.IEnumerable<string> targetPaths, System.Threading.CancellationToken cancellationToken)
        {
            // The target path list goes as the body and the answer is read into a Dictionary keyed
            // by string.
            return ApiRequest.SendAsync<System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HyperlinkTargetDTO>>(_httpClient, "POST", "api/submission/GetHyperlinkTargets", new object[] { "viewId", viewId, "sourceNodeId", sourceNodeId }, true, targetPaths, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> BranchNodeAsync(string snapshotId, int? generation, string nodeId, System.Collections.Generic.IEnumerable<string> objectIds)
        {
            return BranchNodeAsync(snapshotId, generation, nodeId, objectIds, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<string> BranchNode(string snapshotId, int? generation, string nodeId, System.Collections.Generic.IEnumerable<string> objectIds)
        {
            return System.Threading.Tasks.Task.Run(async () => await BranchNodeAsync(snapshotId, generation, nodeId, objectIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> BranchNodeAsync(string snapshotId, int? generation, string nodeId, System.Collections.Generic.IEnumerable<string> objectIds, System.Threading.CancellationToken cancellationToken)
        {
            // Sends the object IDs as the body and reads a list of strings back.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<string>>(_httpClient, "POST", "api/submission/BranchNode", new object[] { "snapshotId", snapshotId, "generation", generation, "nodeId", nodeId }, true, objectIds, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> MergeNodesAsync(string snapshotId, int? generation, string objectId, System.Collections.Generic.IEnumerable<string> nodeIds)
        {
            return MergeNodesAsync(snapshotId, generation, objectId, nodeIds, System.Threading.CancellationToken.None);
        }

        public string MergeNodes(string snapshotId, int? generation, string objectId, System.Collections.Generic.IEnumerable<string> nodeIds)
        {
            return System.Threading.Tasks.Task.Run(async () => await MergeNodesAsync(snapshotId, generation, objectId, nodeIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> MergeNodesAsync(string snapshotId, int? generation, string objectId, System.Collections.Generic.IEnumerable<string> nodeIds, System.Threading.CancellationToken cancellationToken)
        {
            // The node IDs go as the body with objectId in the query; the answer is a single
            // string.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submission/MergeNodes", new object[] { "snapshotId", snapshotId, "generation", generation, "objectId", objectId }, true, nodeIds, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO> GetDictionaryAsync(int? viewId, string key)
        {
            return GetDictionaryAsync(viewId, key, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO GetDictionary(int? viewId, string key)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetDictionaryAsync(viewId, key, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO> GetDictionaryAsync(int? viewId, string key, System.Threading.CancellationToken cancellationToken)
        {
            // Reads the Explorer service's DictionaryResultDTO type, keyed by viewId and a string
            // key.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO>(_httpClient, "GET", "api/submission/GetDictionary", new object[] { "viewId", viewId, "key", key }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordGroupDto>> GetKeywordsAsync(int? viewId)
        {
            return GetKeywordsAsync(viewId, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordGroupDto> GetKeywords(int? viewId)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetKeywordsAsync(viewId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordGroupDto>> GetKeywordsAsync(int? viewId, System.Threading.CancellationToken cancellationToken)
        {
            // GET with only viewId, reading a list of Ectd4KeywordGroupDto.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordGroupDto>>(_httpClient, "GET", "api/submission/GetKeywords", new object[] { "viewId", viewId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateKeywordsAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordUpdateDto> updates)
        {
            return UpdateKeywordsAsync(viewId, updates, System.Threading.CancellationToken.None);
        }

        public void UpdateKeywords(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordUpdateDto> updates)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateKeywordsAsync(viewId, updates, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateKeywordsAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordUpdateDto> updates, System.Threading.CancellationToken cancellationToken)
        {
            // viewId in the query and the keyword updates as the body, with no result.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/UpdateKeywords", new object[] { "viewId", viewId }, true, updates, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> AddReplyAsync(string snapshotId, int? generation, string noteId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data)
        {
            return AddReplyAsync(snapshotId, generation, noteId, data, System.Threading.CancellationToken.None);
        }

        public string AddReply(string snapshotId, int? generation, string noteId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data)
        {
            return System.Threading.Tasks.Task.Run(async () => await AddReplyAsync(snapshotId, generation, noteId, data, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> AddReplyAsync(string snapshotId, int? generation, string noteId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data, System.Threading.CancellationToken cancellationToken)
        {
            // noteId joins snapshotId and generation in the query; the NoteReplyUpdateDto is the
            // body and a string is read back.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/submission/AddReply", new object[] { "snapshotId", snapshotId, "generation", generation, "noteId", noteId }, true, data, cancellationToken);
        }

        public System.Threading.Tasks.Task DeleteReplyAsync(string snapshotId, int? generation, string noteId, string replyId)
        {
            return DeleteReplyAsync(snapshotId, generation, noteId, replyId, System.Threading.CancellationToken.None);
        }

        public void DeleteReply(string snapshotId, int? generation, string noteId, string replyId)
        {
            System.Threading.Tasks.Task.Run(async () => await DeleteReplyAsync(snapshotId, generation, noteId, replyId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task DeleteReplyAsync(string snapshotId, int? generation, string noteId, string replyId, System.Threading.CancellationToken cancellationToken)
        {
            // Body-less POST; noteId and replyId name the reply alongside snapshotId and
            // generation.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/DeleteReply", new object[] { "snapshotId", snapshotId, "generation", generation, "noteId", noteId, "replyId", replyId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateReplyAsync(string snapshotId, int? generation, string noteId, string replyId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data)
        {
            return UpdateReplyAsync(snapshotId, generation, noteId, replyId, data, System.Threading.CancellationToken.None);
        }

        public void UpdateReply(string snapshotId, int? generation, string noteId, string replyId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateReplyAsync(snapshotId, generation, noteId, replyId, data, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateReplyAsync(string snapshotId, int? generation, string noteId, string replyId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data, System.Threading.CancellationToken cancellationToken)
        {
            // Same query pairs as DeleteReplyAsync plus the NoteReplyUpdateDto as the body, the
            // same type AddReply sends.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/submission/UpdateReply", new object[] { "snapshotId", snapshotId, "generation", generation, "noteId", noteId, "replyId", replyId }, true, data, cancellationToken);
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyDTO> GetReplyAsync(string snapshotId, int? generation, string noteId, string replyId)
        {
            return GetReplyAsync(snapshotId, generation, noteId, replyId, System.Threading.CancellationToken.None);
        }

        public Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyDTO GetReply(string snapshotId, int? generation, string noteId, string replyId)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetReplyAsync(snapshotId, generation, noteId, replyId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyDTO> GetReplyAsync(string snapshotId, int? generation, string noteId, string replyId, System.Threading.CancellationToken cancellationToken)
        {
            // The only GET in this class that sends a generation pair; it reads a NoteReplyDTO.
            return ApiRequest.SendAsync<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyDTO>(_httpClient, "GET", "api/submission/GetReply", new object[] { "snapshotId", snapshotId, "generation", generation, "noteId", noteId, "replyId", replyId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.RegionalInfoDTO>> GetRegionalInfoAsync(int? viewId)
        {
            return GetRegionalInfoAsync(viewId, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.RegionalInfoDTO> GetRegionalInfo(int? viewId)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetRegionalInfoAsync(viewId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.RegionalInfoDTO>> GetRegionalInfoAsync(int? viewId, System.Threading.CancellationToken cancellationToken)
        {
            // GET with only viewId, reading a list of RegionalInfoDTO.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.RegionalInfoDTO>>(_httpClient, "GET", "api/submission/GetRegionalInfo", new object[] { "viewId", viewId }, false, null, cancellationToken);
        }
    }
}

namespace Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public interface ISubmissionServiceClientBase
    {
        System.Threading.Tasks.Task<string> UseAsync(string containerId);

        string Use(string containerId);

        System.Threading.Tasks.Task<string> UseAsync(string containerId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task DiscardAsync(string snapshotId);

        void Discard(string snapshotId);

        System.Threading.Tasks.Task DiscardAsync(string snapshotId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDTO> CreateViewAsync(string snapshotId, string partId, int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDTO CreateView(string snapshotId, string partId, int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDTO> CreateViewAsync(string snapshotId, string partId, int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task CloseViewAsync(int? viewId);

        void CloseView(int? viewId);

        System.Threading.Tasks.Task CloseViewAsync(int? viewId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task LockAsync(string snapshotId, int? generation, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.LockType? type, bool? autoRelease);

        void Lock(string snapshotId, int? generation, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.LockType? type, bool? autoRelease);

        System.Threading.Tasks.Task LockAsync(string snapshotId, int? generation, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.LockType? type, bool? autoRelease, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task ReleaseAsync(string snapshotId, int? generation, string id);

        void Release(string snapshotId, int? generation, string id);

        System.Threading.Tasks.Task ReleaseAsync(string snapshotId, int? generation, string id, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task ReleaseAllAsync(string snapshotId);

        void ReleaseAll(string snapshotId);

        System.Threading.Tasks.Task ReleaseAllAsync(string snapshotId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task SaveChangesAsync(string snapshotId);

        void SaveChanges(string snapshotId);

        System.Threading.Tasks.Task SaveChangesAsync(string snapshotId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdateNodeAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node);

        void UpdateNode(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node);

        System.Threading.Tasks.Task UpdateNodeAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdateNodesAsync(string snapshotId, int? generation, OperationMode? mode, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.UpdateNodesRequestDTO request);

        void UpdateNodes(string snapshotId, int? generation, OperationMode? mode, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.UpdateNodesRequestDTO request);

        System.Threading.Tasks.Task UpdateNodesAsync(string snapshotId, int? generation, OperationMode? mode, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.UpdateNodesRequestDTO request, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<string> AddNodeAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node);

        string AddNode(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node);

        System.Threading.Tasks.Task<string> AddNodeAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeDTO node, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task MoveItemAsync(string snapshotId, int? generation, string id, string relatedId, NodeRelation? relation);

        void MoveItem(string snapshotId, int? generation, string id, string relatedId, NodeRelation? relation);

        System.Threading.Tasks.Task MoveItemAsync(string snapshotId, int? generation, string id, string relatedId, NodeRelation? relation, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<string> CopyItemAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData);

        string CopyItem(string snapshotId, int? generation, string relatedId, NodeRelation? relation, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData);

        System.Threading.Tasks.Task<string> CopyItemAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task DeleteItemAsync(string snapshotId, int? generation, string itemId);

        void DeleteItem(string snapshotId, int? generation, string itemId);

        System.Threading.Tasks.Task DeleteItemAsync(string snapshotId, int? generation, string itemId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task DeleteItemsAsync(string snapshotId, int? generation, string parentId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes);

        void DeleteItems(string snapshotId, int? generation, string parentId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes);

        System.Threading.Tasks.Task DeleteItemsAsync(string snapshotId, int? generation, string parentId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationResultDTO> GetAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationSearchCriteriaDTO criteria);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationResultDTO GetAnnotations(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationSearchCriteriaDTO criteria);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationResultDTO> GetAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationSearchCriteriaDTO criteria, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO> GetSubItemsAsync(int? viewId, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes, string resultId);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO GetSubItems(int? viewId, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes, string resultId);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO> GetSubItemsAsync(int? viewId, string id, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemType? itemTypes, string resultId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemDTO> GetItemAsync(int? viewId, string id);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemDTO GetItem(int? viewId, string id);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewItemDTO> GetItemAsync(int? viewId, string id, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerDTO> GetContainerAsync(string snapshotId, string applicationViewId, string sequenceFilterId);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerDTO GetContainer(string snapshotId, string applicationViewId, string sequenceFilterId);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerDTO> GetContainerAsync(string snapshotId, string applicationViewId, string sequenceFilterId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerPartsDTO> GetPartsAsync(string snapshotId, string applicationViewId, string sequenceFilterId);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerPartsDTO GetParts(string snapshotId, string applicationViewId, string sequenceFilterId);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ContainerPartsDTO> GetPartsAsync(string snapshotId, string applicationViewId, string sequenceFilterId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<string> AddAnnotationAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO annot);

        string AddAnnotation(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO annot);

        System.Threading.Tasks.Task<string> AddAnnotationAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO annot, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsResultDTO> CreateAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsDataDTO data);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsResultDTO CreateAnnotations(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsDataDTO data);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsResultDTO> CreateAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CreateAnnotationsDataDTO data, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdateAnnotationsAsync(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO> annots);

        void UpdateAnnotations(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO> annots);

        System.Threading.Tasks.Task UpdateAnnotationsAsync(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AnnotationDTO> annots, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task BatchUpdateAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BatchUpdateAnnotationsRequestDTO request);

        void BatchUpdateAnnotations(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BatchUpdateAnnotationsRequestDTO request);

        System.Threading.Tasks.Task BatchUpdateAnnotationsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BatchUpdateAnnotationsRequestDTO request, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task DeleteAnnotationsAsync(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<string> ids);

        void DeleteAnnotations(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<string> ids);

        System.Threading.Tasks.Task DeleteAnnotationsAsync(string snapshotId, int? generation, System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task CopyContentAsync(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CopyContentRequestDTO request);

        void CopyContent(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CopyContentRequestDTO request);

        System.Threading.Tasks.Task CopyContentAsync(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.CopyContentRequestDTO request, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task SynchronizeAsync(string snapshotId);

        void Synchronize(string snapshotId);

        System.Threading.Tasks.Task SynchronizeAsync(string snapshotId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task RenumberNodesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> nodeIds);

        void RenumberNodes(int? viewId, System.Collections.Generic.IEnumerable<string> nodeIds);

        System.Threading.Tasks.Task RenumberNodesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> nodeIds, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdatePartAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PartDTO part);

        void UpdatePart(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PartDTO part);

        System.Threading.Tasks.Task UpdatePartAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PartDTO part, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdateBookmarkAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark);

        void UpdateBookmark(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark);

        System.Threading.Tasks.Task UpdateBookmarkAsync(string snapshotId, int? generation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<string> AddBookmarkAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark);

        string AddBookmark(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark);

        System.Threading.Tasks.Task<string> AddBookmarkAsync(string snapshotId, int? generation, string relatedId, NodeRelation? relation, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.BookmarkDTO bookmark, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO> FindItemsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.FindItemCriteriaDTO criteria);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO FindItems(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.FindItemCriteriaDTO criteria);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ItemResultDTO> FindItemsAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.FindItemCriteriaDTO criteria, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task RevertNodeAsync(string snapshotId, int? generation, string nodeId);

        void RevertNode(string snapshotId, int? generation, string nodeId);

        System.Threading.Tasks.Task RevertNodeAsync(string snapshotId, int? generation, string nodeId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task AssignObjectAsync(string snapshotId, int? generation, string nodeId, string objectId, string nodeTitleExpression);

        void AssignObject(string snapshotId, int? generation, string nodeId, string objectId, string nodeTitleExpression);

        System.Threading.Tasks.Task AssignObjectAsync(string snapshotId, int? generation, string nodeId, string objectId, string nodeTitleExpression, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO> AutoAssignObjectAsync(string snapshotId, int? generation, string objectId, AutoAssignOperation? op, string targetBranchId, System.Collections.Generic.Dictionary<string, object> parameters);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO AutoAssignObject(string snapshotId, int? generation, string objectId, AutoAssignOperation? op, string targetBranchId, System.Collections.Generic.Dictionary<string, object> parameters);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.AutoAssignResultDTO> AutoAssignObjectAsync(string snapshotId, int? generation, string objectId, AutoAssignOperation? op, string targetBranchId, System.Collections.Generic.Dictionary<string, object> parameters, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<bool> IsModifiedAsync(string snapshotId);

        bool IsModified(string snapshotId);

        System.Threading.Tasks.Task<bool> IsModifiedAsync(string snapshotId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeDTO>> GetEnvelopesAsync(int? viewId, bool? forEdit);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeDTO> GetEnvelopes(int? viewId, bool? forEdit);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeDTO>> GetEnvelopesAsync(int? viewId, bool? forEdit, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdateEnvelopeAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeUpdateDTO update);

        void UpdateEnvelope(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeUpdateDTO update);

        System.Threading.Tasks.Task UpdateEnvelopeAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.EnvelopeUpdateDTO update, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeAttributeValueDTO>> GetAttributeValueHistoryAsync(int? viewId, string nodeId, string key, string setTypeName, string setKey);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeAttributeValueDTO> GetAttributeValueHistory(int? viewId, string nodeId, string key, string setTypeName, string setKey);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeAttributeValueDTO>> GetAttributeValueHistoryAsync(int? viewId, string nodeId, string key, string setTypeName, string setKey, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO> GetNodeTocSettingsAsync(int? viewId, string nodeId);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO GetNodeTocSettings(int? viewId, string nodeId);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO> GetNodeTocSettingsAsync(int? viewId, string nodeId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdateNodeTocSettingsAsync(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO settings);

        void UpdateNodeTocSettings(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO settings);

        System.Threading.Tasks.Task UpdateNodeTocSettingsAsync(string snapshotId, int? generation, string nodeId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NodeTocSettingsDTO settings, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<bool> CreateTocAsync(int? viewId, string nodeId);

        bool CreateToc(int? viewId, string nodeId);

        System.Threading.Tasks.Task<bool> CreateTocAsync(int? viewId, string nodeId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<FileResponse> CreateTocAsStreamAsync(int? viewId, string nodeId, string options);

        FileResponse CreateTocAsStream(int? viewId, string nodeId, string options);

        System.Threading.Tasks.Task<FileResponse> CreateTocAsStreamAsync(int? viewId, string nodeId, string options, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<int> ElevateInternalObjectsAsync(int? viewId, bool? recursive, bool? saveImmediately, System.Collections.Generic.IEnumerable<string> nodeIds);

        int ElevateInternalObjects(int? viewId, bool? recursive, bool? saveImmediately, System.Collections.Generic.IEnumerable<string> nodeIds);

        System.Threading.Tasks.Task<int> ElevateInternalObjectsAsync(int? viewId, bool? recursive, bool? saveImmediately, System.Collections.Generic.IEnumerable<string> nodeIds, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO>> FindDocumentsAsync(Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.DocumentCriteriaDTO criteria);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO> FindDocuments(Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.DocumentCriteriaDTO criteria);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO>> FindDocumentsAsync(Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.DocumentCriteriaDTO criteria, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<FileResponse> CreateReportAsync(int? viewId, string name, System.Collections.Generic.Dictionary<string, object> parameters);

        FileResponse CreateReport(int? viewId, string name, System.Collections.Generic.Dictionary<string, object> parameters);

        System.Threading.Tasks.Task<FileResponse> CreateReportAsync(int? viewId, string name, System.Collections.Generic.Dictionary<string, object> parameters, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task BuildVolumesAsync(int? viewId, string nodeId);

        void BuildVolumes(int? viewId, string nodeId);

        System.Threading.Tasks.Task BuildVolumesAsync(int? viewId, string nodeId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO>> GetVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO> GetVolumes(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO>> GetVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> AddVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PagePointer> pagePointer);

        System.Collections.Generic.IEnumerable<string> AddVolumes(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PagePointer> pagePointer);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> AddVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PagePointer> pagePointer, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task DeleteVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds);

        void DeleteVolumes(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds);

        System.Threading.Tasks.Task DeleteVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<string> volumeIds, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdateVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO> volumes);

        void UpdateVolumes(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO> volumes);

        System.Threading.Tasks.Task UpdateVolumesAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.VolumeDTO> volumes, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.StatsDTO>> GetStatsAsync(int? viewId, System.Collections.Generic.IEnumerable<string> ids);

        System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.StatsDTO> GetStats(int? viewId, System.Collections.Generic.IEnumerable<string> ids);

        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.StatsDTO>> GetStatsAsync(int? viewId, System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task ChangeViewAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor);

        void ChangeView(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor);

        System.Threading.Tasks.Task ChangeViewAsync(int? viewId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDescriptorDTO descriptor, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task PingAsync(string snapshotId);

        void Ping(string snapshotId);

        System.Threading.Tasks.Task PingAsync(string snapshotId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.QueryResultDTO>> QueryAsync(int? viewId, System.Collections.Generic.IEnumerable<string> querys);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.QueryResultDTO> Query(int? viewId, System.Collections.Generic.IEnumerable<string> querys);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.QueryResultDTO>> QueryAsync(int? viewId, System.Collections.Generic.IEnumerable<string> querys, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationResultDTO>> ReplicateAsync(string containerId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationOptions? options, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicateRequestDTO request);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationResultDTO> Replicate(string containerId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationOptions? options, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicateRequestDTO request);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationResultDTO>> ReplicateAsync(string containerId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicationOptions? options, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ReplicateRequestDTO request, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ProcessingStatusDTO>> GetProcessingStatusAsync(System.Collections.Generic.IEnumerable<string> itemIDs);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ProcessingStatusDTO> GetProcessingStatus(System.Collections.Generic.IEnumerable<string> itemIDs);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ProcessingStatusDTO>> GetProcessingStatusAsync(System.Collections.Generic.IEnumerable<string> itemIDs, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO>> GetObjectUsageAsync(ObjectUsageMode? mode, int? maxResults, int? viewId, System.Collections.Generic.IEnumerable<string> objectIds);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO> GetObjectUsage(ObjectUsageMode? mode, int? maxResults, int? viewId, System.Collections.Generic.IEnumerable<string> objectIds);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO>> GetObjectUsageAsync(ObjectUsageMode? mode, int? maxResults, int? viewId, System.Collections.Generic.IEnumerable<string> objectIds, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO> GetSingleObjectUsageAsync(string objectId, int? viewId);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO GetSingleObjectUsage(string objectId, int? viewId);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ObjectUsageDTO> GetSingleObjectUsageAsync(string objectId, int? viewId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ApplicationViewDTO>> GetApplicationViewsAsync();

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ApplicationViewDTO> GetApplicationViews();

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ApplicationViewDTO>> GetApplicationViewsAsync(System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<int> UpdateObjectAttributesAsync(string snapshotId, bool? filePropertiesOnly, System.Collections.Generic.IEnumerable<string> objectIds);

        int UpdateObjectAttributes(string snapshotId, bool? filePropertiesOnly, System.Collections.Generic.IEnumerable<string> objectIds);

        System.Threading.Tasks.Task<int> UpdateObjectAttributesAsync(string snapshotId, bool? filePropertiesOnly, System.Collections.Generic.IEnumerable<string> objectIds, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task MergeItemAsync(string snapshotId, int? generation, string itemId, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData);

        void MergeItem(string snapshotId, int? generation, string itemId, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData);

        System.Threading.Tasks.Task MergeItemAsync(string snapshotId, int? generation, string itemId, string sourceItemId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.ViewDataDTO sourceViewData, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HistoryNodeDTO>> GetNodeHistoryAsync(int? viewId, string nodeId, bool? full, bool? lookAhead);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HistoryNodeDTO> GetNodeHistory(int? viewId, string nodeId, bool? full, bool? lookAhead);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HistoryNodeDTO>> GetNodeHistoryAsync(int? viewId, string nodeId, bool? full, bool? lookAhead, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task SetReviewStateAsync(string snapshotId, int? generation, string state, OperationMode? mode, System.Collections.Generic.IEnumerable<string> ids);

        void SetReviewState(string snapshotId, int? generation, string state, OperationMode? mode, System.Collections.Generic.IEnumerable<string> ids);

        System.Threading.Tasks.Task SetReviewStateAsync(string snapshotId, int? generation, string state, OperationMode? mode, System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HyperlinkTargetDTO>> GetHyperlinkTargetsAsync(int? viewId, string sourceNodeId, System.Collections.Generic.IEnumerable<string> targetPaths);

        System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HyperlinkTargetDTO> GetHyperlinkTargets(int? viewId, string sourceNodeId, System.Collections.Generic.IEnumerable<string> targetPaths);

        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<string, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.HyperlinkTargetDTO>> GetHyperlinkTargetsAsync(int? viewId, string sourceNodeId, System.Collections.Generic.IEnumerable<string> targetPaths, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> BranchNodeAsync(string snapshotId, int? generation, string nodeId, System.Collections.Generic.IEnumerable<string> objectIds);

        System.Collections.Generic.IEnumerable<string> BranchNode(string snapshotId, int? generation, string nodeId, System.Collections.Generic.IEnumerable<string> objectIds);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<string>> BranchNodeAsync(string snapshotId, int? generation, string nodeId, System.Collections.Generic.IEnumerable<string> objectIds, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<string> MergeNodesAsync(string snapshotId, int? generation, string objectId, System.Collections.Generic.IEnumerable<string> nodeIds);

        string MergeNodes(string snapshotId, int? generation, string objectId, System.Collections.Generic.IEnumerable<string> nodeIds);

        System.Threading.Tasks.Task<string> MergeNodesAsync(string snapshotId, int? generation, string objectId, System.Collections.Generic.IEnumerable<string> nodeIds, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO> GetDictionaryAsync(int? viewId, string key);

        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO GetDictionary(int? viewId, string key);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DictionaryResultDTO> GetDictionaryAsync(int? viewId, string key, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordGroupDto>> GetKeywordsAsync(int? viewId);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordGroupDto> GetKeywords(int? viewId);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordGroupDto>> GetKeywordsAsync(int? viewId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdateKeywordsAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordUpdateDto> updates);

        void UpdateKeywords(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordUpdateDto> updates);

        System.Threading.Tasks.Task UpdateKeywordsAsync(int? viewId, System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.Ectd4KeywordUpdateDto> updates, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<string> AddReplyAsync(string snapshotId, int? generation, string noteId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data);

        string AddReply(string snapshotId, int? generation, string noteId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data);

        System.Threading.Tasks.Task<string> AddReplyAsync(string snapshotId, int? generation, string noteId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task DeleteReplyAsync(string snapshotId, int? generation, string noteId, string replyId);

        void DeleteReply(string snapshotId, int? generation, string noteId, string replyId);

        System.Threading.Tasks.Task DeleteReplyAsync(string snapshotId, int? generation, string noteId, string replyId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task UpdateReplyAsync(string snapshotId, int? generation, string noteId, string replyId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data);

        void UpdateReply(string snapshotId, int? generation, string noteId, string replyId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data);

        System.Threading.Tasks.Task UpdateReplyAsync(string snapshotId, int? generation, string noteId, string replyId, Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyUpdateDto data, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyDTO> GetReplyAsync(string snapshotId, int? generation, string noteId, string replyId);

        Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyDTO GetReply(string snapshotId, int? generation, string noteId, string replyId);

        System.Threading.Tasks.Task<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.NoteReplyDTO> GetReplyAsync(string snapshotId, int? generation, string noteId, string replyId, System.Threading.CancellationToken cancellationToken);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.RegionalInfoDTO>> GetRegionalInfoAsync(int? viewId);

        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.RegionalInfoDTO> GetRegionalInfo(int? viewId);

        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.RegionalInfoDTO>> GetRegionalInfoAsync(int? viewId, System.Threading.CancellationToken cancellationToken);
    }
}

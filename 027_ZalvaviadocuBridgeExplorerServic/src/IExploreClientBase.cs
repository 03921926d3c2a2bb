namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
    using System = global::System;
    
    
    /// <summary>
    /// Exploring legacy service
    /// Version: v1
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public interface IExploreClientBase
    {
        
        /// <param name="request">SearchRequestDTO</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SearchResultDTO> SearchAsync(SearchRequestDTO request);
        
        /// <param name="request">SearchRequestDTO</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        SearchResultDTO Search(SearchRequestDTO request);
        
        /// <param name="request">SearchRequestDTO</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SearchResultDTO> SearchAsync(SearchRequestDTO request, System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="UnitOfWorkNotFoundException">Result container with provided id is not found</exception>
        System.Threading.Tasks.Task<SearchResultDTO> ContinueSearchAsync(string resultId);
        
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="UnitOfWorkNotFoundException">Result container with provided id is not found</exception>
        SearchResultDTO ContinueSearch(string resultId);
        
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="UnitOfWorkNotFoundException">Result container with provided id is not found</exception>
        System.Threading.Tasks.Task<SearchResultDTO> ContinueSearchAsync(string resultId, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="searchRequestDto">Search request</param>
        /// <returns>Returns list of counts of DVOs by type</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<DVOCountDTO>> SearchResultCountAsync(SearchRequestDTO searchRequestDto);
        
        /// <param name="searchRequestDto">Search request</param>
        /// <returns>Returns list of counts of DVOs by type</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Collections.Generic.IEnumerable<DVOCountDTO> SearchResultCount(SearchRequestDTO searchRequestDto);
        
        /// <param name="searchRequestDto">Search request</param>
        /// <returns>Returns list of counts of DVOs by type</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<DVOCountDTO>> SearchResultCountAsync(SearchRequestDTO searchRequestDto, System.Threading.CancellationToken cancellationToken);
        
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<object>> SearchSubLevelsAsync(string key, SearchRequestDTO searchRequestDto);
        
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Collections.Generic.IEnumerable<object> SearchSubLevels(string key, SearchRequestDTO searchRequestDto);
        
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<object>> SearchSubLevelsAsync(string key, SearchRequestDTO searchRequestDto, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="ids">Ids of the objects that should be returned</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<DVOBaseDTO>> GetAsync(System.Collections.Generic.IEnumerable<string> ids);
        
        /// <param name="ids">Ids of the objects that should be returned</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Collections.Generic.IEnumerable<DVOBaseDTO> Get(System.Collections.Generic.IEnumerable<string> ids);
        
        /// <param name="ids">Ids of the objects that should be returned</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<DVOBaseDTO>> GetAsync(System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="unit">DvoUnit</param>
        /// <returns>Returns map of ids and create results for dto's</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="DOArchiveExceptionDeserialized">Document information validation failed</exception>
        /// <exception cref="GenericException">Creation was not possible</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<CreateResultEnum, string>> CreateAsync(CreateOptions? options, DVOUnitDTO unit);
        
        /// <param name="unit">DvoUnit</param>
        /// <returns>Returns map of ids and create results for dto's</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="DOArchiveExceptionDeserialized">Document information validation failed</exception>
        /// <exception cref="GenericException">Creation was not possible</exception>
        System.Collections.Generic.Dictionary<CreateResultEnum, string> Create(CreateOptions? options, DVOUnitDTO unit);
        
        /// <param name="unit">DvoUnit</param>
        /// <returns>Returns map of ids and create results for dto's</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="DOArchiveExceptionDeserialized">Document information validation failed</exception>
        /// <exception cref="GenericException">Creation was not possible</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<CreateResultEnum, string>> CreateAsync(CreateOptions? options, DVOUnitDTO unit, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="unit">DvoUnit</param>
        /// <returns>Returns map of ids and create results for dto's</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<CreateResultEnum, string>> CreateFromTemplateAsync(string templateObjectId, CreateOptions? options, DVOUnitDTO unit);
        
        /// <param name="unit">DvoUnit</param>
        /// <returns>Returns map of ids and create results for dto's</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Collections.Generic.Dictionary<CreateResultEnum, string> CreateFromTemplate(string templateObjectId, CreateOptions? options, DVOUnitDTO unit);
        
        /// <param name="unit">DvoUnit</param>
        /// <returns>Returns map of ids and create results for dto's</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<CreateResultEnum, string>> CreateFromTemplateAsync(string templateObjectId, CreateOptions? options, DVOUnitDTO unit, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="unit">DvoUnit</param>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<string> CopyAsync(string sourceObjectId, CreateMethod? method, CreateOptions? options, DVOUnitDTO unit);
        
        /// <param name="unit">DvoUnit</param>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        string Copy(string sourceObjectId, CreateMethod? method, CreateOptions? options, DVOUnitDTO unit);
        
        /// <param name="unit">DvoUnit</param>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<string> CopyAsync(string sourceObjectId, CreateMethod? method, CreateOptions? options, DVOUnitDTO unit, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="blind">Defines whether FUNC_BLIND should be used</param>
        /// <param name="ids">Ids of the objects that should be deleted</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<FunctionResultDTO>> DeleteAsync(bool? blind, System.Collections.Generic.IEnumerable<string> ids);
        
        /// <param name="blind">Defines whether FUNC_BLIND should be used</param>
        /// <param name="ids">Ids of the objects that should be deleted</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Collections.Generic.IEnumerable<FunctionResultDTO> Delete(bool? blind, System.Collections.Generic.IEnumerable<string> ids);
        
        /// <param name="blind">Defines whether FUNC_BLIND should be used</param>
        /// <param name="ids">Ids of the objects that should be deleted</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<FunctionResultDTO>> DeleteAsync(bool? blind, System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="lock">Defines the state for lock/delete operation</param>
        /// <param name="blind">Defines whether FUNC_BLIND should be used</param>
        /// <param name="ids">Ids of the objects that should be locked/deleted</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<FunctionResultDTO>> LockAsync(bool? @lock, bool? blind, System.Collections.Generic.IEnumerable<string> ids);
        
        /// <param name="lock">Defines the state for lock/delete operation</param>
        /// <param name="blind">Defines whether FUNC_BLIND should be used</param>
        /// <param name="ids">Ids of the objects that should be locked/deleted</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Collections.Generic.IEnumerable<FunctionResultDTO> Lock(bool? @lock, bool? blind, System.Collections.Generic.IEnumerable<string> ids);
        
        /// <param name="lock">Defines the state for lock/delete operation</param>
        /// <param name="blind">Defines whether FUNC_BLIND should be used</param>
        /// <param name="ids">Ids of the objects that should be locked/deleted</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<FunctionResultDTO>> LockAsync(bool? @lock, bool? blind, System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="dtos">DVOs that should be update</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="DOArchiveExceptionDeserialized">Document information validation failed</exception>
        /// <exception cref="GenericException">Update was not possible</exception>
        System.Threading.Tasks.Task UpdateAsync(System.Collections.Generic.IEnumerable<DVOBaseDTO> dtos);
        
        /// <param name="dtos">DVOs that should be update</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="DOArchiveExceptionDeserialized">Document information validation failed</exception>
        /// <exception cref="GenericException">Update was not possible</exception>
        void Update(System.Collections.Generic.IEnumerable<DVOBaseDTO> dtos);
        
        /// <param name="dtos">DVOs that should be update</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="DOArchiveExceptionDeserialized">Document information validation failed</exception>
        /// <exception cref="GenericException">Update was not possible</exception>
        System.Threading.Tasks.Task UpdateAsync(System.Collections.Generic.IEnumerable<DVOBaseDTO> dtos, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="updates">List of updates</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="DOArchiveExceptionDeserialized">Document information validation failed</exception>
        /// <exception cref="GenericException">Update was not possible</exception>
        System.Threading.Tasks.Task UpdateSelectiveAsync(System.Collections.Generic.IEnumerable<PropertyUpdateDTO> updates);
        
        /// <param name="updates">List of updates</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="DOArchiveExceptionDeserialized">Document information validation failed</exception>
        /// <exception cref="GenericException">Update was not possible</exception>
        void UpdateSelective(System.Collections.Generic.IEnumerable<PropertyUpdateDTO> updates);
        
        /// <param name="updates">List of updates</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="DOArchiveExceptionDeserialized">Document information validation failed</exception>
        /// <exception cref="GenericException">Update was not possible</exception>
        System.Threading.Tasks.Task UpdateSelectiveAsync(System.Collections.Generic.IEnumerable<PropertyUpdateDTO> updates, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="executeProcedureDto">Execute procedure dto</param>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="GenericException">Execution was not possible</exception>
        System.Threading.Tasks.Task<bool> ExecuteProcedureAsync(ExecuteProcedureDTO executeProcedureDto);
        
        /// <param name="executeProcedureDto">Execute procedure dto</param>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="GenericException">Execution was not possible</exception>
        bool ExecuteProcedure(ExecuteProcedureDTO executeProcedureDto);
        
        /// <param name="executeProcedureDto">Execute procedure dto</param>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        /// <exception cref="GenericException">Execution was not possible</exception>
        System.Threading.Tasks.Task<bool> ExecuteProcedureAsync(ExecuteProcedureDTO executeProcedureDto, System.Threading.CancellationToken cancellationToken);
        
        /// <param name="setTo">VersionSetTo</param>
        /// <param name="documentIds">Ids of the object for suggestion</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SuggestedVersionDTO> SuggestVersionAsync(VersionSetTo? setTo, System.Collections.Generic.IEnumerable<string> documentIds);
        
        /// <param name="setTo">VersionSetTo</param>
        /// <param name="documentIds">Ids of the object for suggestion</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        SuggestedVersionDTO SuggestVersion(VersionSetTo? setTo, System.Collections.Generic.IEnumerable<string> documentIds);
        
        /// <param name="setTo">VersionSetTo</param>
        /// <param name="documentIds">Ids of the object for suggestion</param>
        /// <returns>OK</returns>
        /// <exception cref="ExplorerClientModel.ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<SuggestedVersionDTO> SuggestVersionAsync(VersionSetTo? setTo, System.Collections.Generic.IEnumerable<string> documentIds, System.Threading.CancellationToken cancellationToken);
    }
}

#pragma warning disable 1591

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    using System = global::System;
    
    
    public interface IExplore
    {
        /// <summary>
        /// Criteria arrive as a single string plus a name-to-value parameter dictionary, and the
        /// whole result comes back as one SearchResultDTO.
        /// </summary>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SearchResultDTO Search(string criteriaString, System.Collections.Generic.Dictionary<string, object> parameters);
        
        /// <summary>
        /// Takes only a result id, with no criteria or parameters, so whatever the continuation
        /// needs has to be reachable from that id.
        /// </summary>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SearchResultDTO ContinueSearch(string resultId);
        
        /// <summary>
        /// Takes the same inputs as Search but returns a sequence of DVOCountDTO records instead of
        /// a SearchResultDTO.
        /// </summary>
        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DVOCountDTO> SearchResultCount(string criteriaString, System.Collections.Generic.Dictionary<string, object> parameters);
        
        /// <summary>
        /// Elements are typed only as object, so callers must cast each one. The key string is the
        /// only input beyond those of Search.
        /// </summary>
        System.Collections.Generic.IEnumerable<object> SearchSubLevels(string criteriaString, System.Collections.Generic.Dictionary<string, object> parameters, string key);
        
        System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DVOBaseDTO> Get(string[] ids);
        
        /// <summary>
        /// The outcome is a dictionary keyed by CreateResultEnum with string values, so callers
        /// read each result by its enum key rather than by position.
        /// </summary>
        System.Collections.Generic.Dictionary<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum, string> Create(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.CreateOptions options, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO document, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.VersionDTO version, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.InfoObjectDTO infoObject);
        
        System.Collections.Generic.Dictionary<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum, string> CreateFromTemplate(string templateObjectId, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.CreateOptions options, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO document, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.VersionDTO version, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.InfoObjectDTO infoObject);
        
        /// <summary>
        /// Unlike Create, returns a single string rather than a dictionary of outcomes, and it also
        /// takes a CreateMethod.
        /// </summary>
        string Copy(string sourceObjectId, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.CreateMethod method, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.CreateOptions options, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO document, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.VersionDTO version, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.InfoObjectDTO infoObject);
        
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.FunctionResultDTO[] Delete(string[] ids, bool blind);
        
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.FunctionResultDTO[] Lock(string[] ids, bool @lock, bool blind);
        
        /// <summary>
        /// Overloaded with the PropertyUpdateDTO[] form, so a bare null argument matches both
        /// overloads and does not compile. Pass a typed array or cast instead.
        /// </summary>
        void Update(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DVOBaseDTO[] dtos);
        
        void Update(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.PropertyUpdateDTO[] updates);
        
        /// <summary>
        /// Runs against a set of object ids and reports the whole call as a single bool rather than
        /// one result per object.
        /// </summary>
        bool ExecuteProcedure(string[] objectIDs, string procedureName, System.Collections.Generic.Dictionary<string, object> executionParameters);
        
        /// <summary>
        /// Takes several document ids yet returns a single SuggestedVersionDTO.
        /// </summary>
        Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SuggestedVersionDTO SuggestVersion(string[] documentIds);
        
        /// <summary>
        /// None of the Task-returning members takes a CancellationToken, so a call started through
        /// this interface cannot be cancelled by the caller.
        /// </summary>
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SearchResultDTO> SearchAsync(string criteriaString, System.Collections.Generic.Dictionary<string, object> parameters);
        
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SearchResultDTO> ContinueSearchAsync(string resultId);
        
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DVOCountDTO>> SearchResultCountAsync(string criteriaString, System.Collections.Generic.Dictionary<string, object> parameters);
        
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<object>> SearchSubLevelsAsync(string criteriaString, System.Collections.Generic.Dictionary<string, object> parameters, string key);
        
        System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DVOBaseDTO>> GetAsync(string[] ids);
        
        System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.CreateResultEnum, string>> CreateAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.CreateOptions options, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO document, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.VersionDTO version, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.InfoObjectDTO infoObject);
        
        System.Threading.Tasks.Task<string> CopyAsync(string sourceObjectId, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.CreateMethod method, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.CreateOptions options, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DocumentDTO document, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.VersionDTO version, Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.InfoObjectDTO infoObject);
        
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.FunctionResultDTO[]> DeleteAsync(string[] ids, bool blind);
        
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.FunctionResultDTO[]> LockAsync(string[] ids, bool @lock, bool blind);
        
        /// <summary>
        /// The same overload rule as Update applies, so a null argument must be cast to one of the
        /// two array types.
        /// </summary>
        System.Threading.Tasks.Task UpdateAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.DVOBaseDTO[] dtos);
        
        System.Threading.Tasks.Task UpdateAsync(Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.PropertyUpdateDTO[] updates);
        
        System.Threading.Tasks.Task<bool> ExecuteProcedureAsync(string[] objectIDs, string procedureName, System.Collections.Generic.Dictionary<string, object> executionParameters);
        
        System.Threading.Tasks.Task<Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.SuggestedVersionDTO> SuggestVersionAsync(string[] documentIds);
    }
}

#pragma warning restore 1591

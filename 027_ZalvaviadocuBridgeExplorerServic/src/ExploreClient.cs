/*
 * Gives callers the IExplore interface over the Explorer service by handing each interface method
 * to one ExploreClientBase built on the caller's HttpClient. Loose arguments are packed into the
 * request objects the base takes. Search criteria and parameters go into SearchRequestDTO, and
 * document, version and info object go into DVOUnitDTO. Procedure calls go into
 * ExecuteProcedureDTO. Non-nullable enum and bool arguments widen to the base's nullable
 * parameters, so a value is always passed on. The blocking and async members use the same mapping,
 * and the only instance state is the base client set in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    /// <summary>
    /// IExplore over the generated ExploreClientBase: each member forwards one request, wrapping
    /// the arguments into the request DTOs the service takes (SearchRequestDTO, DVOUnitDTO,
    /// ExecuteProcedureDTO) and reordering them where the base wants the query arguments first.
    /// </summary>
    public class ExploreClient : IExplore
    {
        /// <summary>
        /// Set once in the constructor and never replaced; every member below forwards to it, so
        /// all calls on one instance go through the same HttpClient.
        /// </summary>
        private readonly ExploreClientBase _base;

        /// <summary>
        /// The name the service is configured under (servicehosts); the same for every instance.
        /// </summary>
        public static string ServiceName => "ExplorerService";

        /// <summary>
        /// The HttpClient is not disposed here; the caller owns it.
        /// </summary>
        public ExploreClient(HttpClient httpClient)
        {
            // The base keeps the given HttpClient reference, so that client's BaseAddress decides
            // where the api/explore routes are sent.
            _base = new ExploreClientBase(httpClient);
        }

        public SearchResultDTO Search(string criteriaString, Dictionary<string, object> parameters)
        {
            // Search, SearchResultCount and SearchSubLevels all build the same SearchRequestDTO
            // from the two arguments; a null parameters dictionary is passed on as is.
            return _base.Search(new SearchRequestDTO { CriteriaString = criteriaString, Parameters = parameters });
        }

        public SearchResultDTO ContinueSearch(string resultId)
        {
            return _base.ContinueSearch(resultId);
        }

        public IEnumerable<DVOCountDTO> SearchResultCount(string criteriaString, Dictionary<string, object> parameters)
        {
            return _base.SearchResultCount(new SearchRequestDTO { CriteriaString = criteriaString, Parameters = parameters });
        }

        public IEnumerable<object> SearchSubLevels(string criteriaString, Dictionary<string, object> parameters, string key)
        {
            // The interface takes key last, but the base wants it first, because key is a query
            // value while the DTO is the body.
            return _base.SearchSubLevels(key, new SearchRequestDTO { CriteriaString = criteriaString, Parameters = parameters });
        }

        public IEnumerable<DVOBaseDTO> Get(string[] ids)
        {
            // The array converts to IEnumerable<string> without a copy and becomes the request
            // body as it is.
            return _base.Get(ids);
        }

        public Dictionary<CreateResultEnum, string> Create(CreateOptions options, DocumentDTO document, VersionDTO version, InfoObjectDTO infoObject)
        {
            // The non-nullable options widens to CreateOptions?, so the base always receives a
            // value for it; the three parts travel together in one DVOUnitDTO body.
            return _base.Create(options, new DVOUnitDTO { Document = document, Version = version, InfoObject = infoObject });
        }

        public Dictionary<CreateResultEnum, string> CreateFromTemplate(string templateObjectId, CreateOptions options, DocumentDTO document, VersionDTO version, InfoObjectDTO infoObject)
        {
            return _base.CreateFromTemplate(templateObjectId, options, new DVOUnitDTO { Document = document, Version = version, InfoObject = infoObject });
        }

        public string Copy(string sourceObjectId, CreateMethod method, CreateOptions options, DocumentDTO document, VersionDTO version, InfoObjectDTO infoObject)
        {
            // Both method and options widen to nullable here as well, so neither is ever passed as
            // null.
            return _base.Copy(sourceObjectId, method, options, new DVOUnitDTO { Document = document, Version = version, InfoObject = infoObject });
        }

        public FunctionResultDTO[] Delete(string[] ids, bool blind)
        {
            // blind moves in front of ids to match the base signature; ToArray turns the returned
            // sequence into the array the interface declares.
            return _base.Delete(blind, ids).ToArray();
        }

        public FunctionResultDTO[] Lock(string[] ids, bool @lock, bool blind)
        {
            // Same reordering as Delete: the two flags go first as query values and ids last as
            // the body.
            return _base.Lock(@lock, blind, ids).ToArray();
        }

        public void Update(DVOBaseDTO[] dtos)
        {
            _base.Update(dtos);
        }

        public void Update(PropertyUpdateDTO[] updates)
        {
            // This overload goes to the UpdateSelective route, not Update; only the element type
            // of the argument chooses between them.
            _base.UpdateSelective(updates);
        }

        public bool ExecuteProcedure(string[] objectIDs, string procedureName, Dictionary<string, object> executionParameters)
        {
            // Object ids, procedure name and parameters are packed into one ExecuteProcedureDTO
            // body; the bool result is whatever the service answers.
            return _base.ExecuteProcedure(new ExecuteProcedureDTO { ObjectIds = objectIDs, ProcedureName = procedureName, ExecutionParameters = executionParameters });
        }

        /// <summary>
        /// No setTo is sent, so the service suggests its default (the next version).
        /// </summary>
        public SuggestedVersionDTO SuggestVersion(string[] documentIds)
        {
            return _base.SuggestVersion(null, documentIds);
        }

        public Task<SearchResultDTO> SearchAsync(string criteriaString, Dictionary<string, object> parameters)
        {
            // Async members that need no further work return the base task directly, so no extra
            // async state machine is built.
            return _base.SearchAsync(new SearchRequestDTO { CriteriaString = criteriaString, Parameters = parameters });
        }

        public Task<SearchResultDTO> ContinueSearchAsync(string resultId)
        {
            return _base.ContinueSearchAsync(resultId);
        }

        public Task<IEnumerable<DVOCountDTO>> SearchResultCountAsync(string criteriaString, Dictionary<string, object> parameters)
        {
            return _base.SearchResultCountAsync(new SearchRequestDTO { CriteriaString = criteriaString, Parameters = parameters });
        }

        public Task<IEnumerable<object>> SearchSubLevelsAsync(string criteriaString, Dictionary<string, object> parameters, string key)
        {
            return _base.SearchSubLevelsAsync(key, new SearchRequestDTO { CriteriaString = criteriaString, Parameters = parameters });
        }

        public Task<IEnumerable<DVOBaseDTO>> GetAsync(string[] ids)
        {
            return _base.GetAsync(ids);
        }

        public Task<Dictionary<CreateResultEnum, string>> CreateAsync(CreateOptions options, DocumentDTO document, VersionDTO version, InfoObjectDTO infoObject)
        {
            return _base.CreateAsync(options, new DVOUnitDTO { Document = document, Version = version, InfoObject = infoObject });
        }

        public Task<string> CopyAsync(string sourceObjectId, CreateMethod method, CreateOptions options, DocumentDTO document, VersionDTO version, InfoObjectDTO infoObject)
        {
            return _base.CopyAsync(sourceObjectId, method, options, new DVOUnitDTO { Document = document, Version = version, InfoObject = infoObject });
        }

        public async Task<FunctionResultDTO[]> DeleteAsync(string[] ids, bool blind)
        {
            // Awaits only to turn the sequence into an array; ConfigureAwait(false) keeps that
            // step from resuming on the caller's synchronization context.
            return (await _base.DeleteAsync(blind, ids).ConfigureAwait(false)).ToArray();
        }

        public async Task<FunctionResultDTO[]> LockAsync(string[] ids, bool @lock, bool blind)
        {
            return (await _base.LockAsync(@lock, blind, ids).ConfigureAwait(false)).ToArray();
        }

        public Task UpdateAsync(DVOBaseDTO[] dtos)
        {
            return _base.UpdateAsync(dtos);
        }

        public Task UpdateAsync(PropertyUpdateDTO[] updates)
        {
            return _base.UpdateSelectiveAsync(updates);
        }

        public Task<bool> ExecuteProcedureAsync(string[] objectIDs, string procedureName, Dictionary<string, object> executionParameters)
        {
            return _base.ExecuteProcedureAsync(new ExecuteProcedureDTO { ObjectIds = objectIDs, ProcedureName = procedureName, ExecutionParameters = executionParameters });
        }

        public Task<SuggestedVersionDTO> SuggestVersionAsync(string[] documentIds)
        {
            // Like SuggestVersion, setTo is left null here.
            return _base.SuggestVersionAsync(null, documentIds);
        }
    }
}

/*
 * Sends each Explorer service operation as one HTTP call through ApiRequest.SendAsync on the
 * stored HttpClient. Every operation has three overloads. An async overload taking a
 * CancellationToken makes the call, an async overload without a token passes
 * CancellationToken.None, and a blocking overload runs the token overload on Task.Run and waits.
 * Each call passes the verb, the route, scalar arguments as alternating name/value pairs, a body
 * flag, the body object and the token. Results are typed by the generic argument, except the two
 * update routes, which use the non-generic form. The only field is the HttpClient reference.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
    using System = global::System;

    /// <summary>
    /// Implements IExploreClientBase over the caller's HttpClient (its BaseAddress, default headers
    /// and lifetime apply). Routes, relative to the BaseAddress (query: scalar arguments; body: JSON;
    /// answer: JSON of the result, "file" = raw bytes, void = 200/204 with no body):
    /// <code>
    /// POST api/explore/Search  query: -  body: SearchRequestDTO  answer: SearchResultDTO
    /// GET  api/explore/ContinueSearch  query: resultId  body: -  answer: SearchResultDTO
    /// POST api/explore/SearchResultCount  query: -  body: SearchRequestDTO  answer: IEnumerable{DVOCountDTO}
    /// POST api/explore/SearchSubLevels  query: key  body: SearchRequestDTO  answer: IEnumerable{object}
    /// POST api/explore/Get  query: -  body: IEnumerable{string}  answer: IEnumerable{DVOBaseDTO}
    /// POST api/explore/Create  query: options  body: DVOUnitDTO  answer: Dictionary{CreateResultEnum, string}
    /// POST api/explore/CreateFromTemplate  query: templateObjectId, options  body: DVOUnitDTO  answer: Dictionary{CreateResultEnum, string}
    /// POST api/explore/Copy  query: sourceObjectId, method, options  body: DVOUnitDTO  answer: string
    /// POST api/explore/Delete  query: blind  body: IEnumerable{string}  answer: IEnumerable{FunctionResultDTO}
    /// POST api/explore/Lock  query: lock, blind  body: IEnumerable{string}  answer: IEnumerable{FunctionResultDTO}
    /// POST api/explore/Update  query: -  body: IEnumerable{DVOBaseDTO}  answer: void
    /// POST api/explore/UpdateSelective  query: -  body: IEnumerable{PropertyUpdateDTO}  answer: void
    /// POST api/explore/ExecuteProcedure  query: -  body: ExecuteProcedureDTO  answer: bool
    /// POST api/explore/SuggestVersion  query: setTo  body: IEnumerable{string}  answer: SuggestedVersionDTO
    /// </code>
    /// </summary>
    public partial class ExploreClientBase : IExploreClientBase
    {
        /// <summary>
        /// Stored as given and shared by all requests; this class neither disposes it nor changes
        /// its settings.
        /// </summary>
        private readonly System.Net.Http.HttpClient _httpClient;

        public ExploreClientBase(System.Net.Http.HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public System.Threading.Tasks.Task<SearchResultDTO> SearchAsync(SearchRequestDTO request)
        {
            // Token-less overloads pass CancellationToken.None, so such a call cannot be
            // cancelled; callers that need cancellation use the overload with a token.
            return SearchAsync(request, System.Threading.CancellationToken.None);
        }

        public SearchResultDTO Search(SearchRequestDTO request)
        {
            // Task.Run starts the async call on a thread-pool thread, so its awaits do not need
            // the calling thread's synchronization context while that thread blocks.
            // GetAwaiter().GetResult() then rethrows the original exception instead of an
            // AggregateException. Every blocking overload below follows this pattern.
            return System.Threading.Tasks.Task.Run(async () => await SearchAsync(request, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<SearchResultDTO> SearchAsync(SearchRequestDTO request, System.Threading.CancellationToken cancellationToken)
        {
            // null means no query pairs, and true together with the request object sends the
            // request as the body; every POST in this class passes true with a body object.
            return ApiRequest.SendAsync<SearchResultDTO>(_httpClient, "POST", "api/explore/Search", null, true, request, cancellationToken);
        }

        public System.Threading.Tasks.Task<SearchResultDTO> ContinueSearchAsync(string resultId)
        {
            return ContinueSearchAsync(resultId, System.Threading.CancellationToken.None);
        }

        public SearchResultDTO ContinueSearch(string resultId)
        {
            // Blocks until the GET completes; the calling thread waits for the whole round trip.
            return System.Threading.Tasks.Task.Run(async () => await ContinueSearchAsync(resultId, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<SearchResultDTO> ContinueSearchAsync(string resultId, System.Threading.CancellationToken cancellationToken)
        {
            // The only GET: resultId is the single query pair, the flag is false and the body is
            // null, so nothing is sent in the body.
            return ApiRequest.SendAsync<SearchResultDTO>(_httpClient, "GET", "api/explore/ContinueSearch", new object[] { "resultId", resultId }, false, null, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<DVOCountDTO>> SearchResultCountAsync(SearchRequestDTO searchRequestDto)
        {
            return SearchResultCountAsync(searchRequestDto, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<DVOCountDTO> SearchResultCount(SearchRequestDTO searchRequestDto)
        {
            return System.Threading.Tasks.Task.Run(async () => await SearchResultCountAsync(searchRequestDto, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<DVOCountDTO>> SearchResultCountAsync(SearchRequestDTO searchRequestDto, System.Threading.CancellationToken cancellationToken)
        {
            // Same body type as Search but a different route; the answer is read as a sequence of
            // DVOCountDTO rather than a SearchResultDTO.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<DVOCountDTO>>(_httpClient, "POST", "api/explore/SearchResultCount", null, true, searchRequestDto, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<object>> SearchSubLevelsAsync(string key, SearchRequestDTO searchRequestDto)
        {
            return SearchSubLevelsAsync(key, searchRequestDto, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<object> SearchSubLevels(string key, SearchRequestDTO searchRequestDto)
        {
            return System.Threading.Tasks.Task.Run(async () => await SearchSubLevelsAsync(key, searchRequestDto, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<object>> SearchSubLevelsAsync(string key, SearchRequestDTO searchRequestDto, System.Threading.CancellationToken cancellationToken)
        {
            // Query arrays alternate name and value: the literal "key" is the parameter name and
            // the key argument its value, while the DTO is the body.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<object>>(_httpClient, "POST", "api/explore/SearchSubLevels", new object[] { "key", key }, true, searchRequestDto, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<DVOBaseDTO>> GetAsync(System.Collections.Generic.IEnumerable<string> ids)
        {
            return GetAsync(ids, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<DVOBaseDTO> Get(System.Collections.Generic.IEnumerable<string> ids)
        {
            return System.Threading.Tasks.Task.Run(async () => await GetAsync(ids, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<DVOBaseDTO>> GetAsync(System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken)
        {
            // The id sequence itself is the body, not wrapped in a DTO, and no query pairs are
            // sent.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<DVOBaseDTO>>(_httpClient, "POST", "api/explore/Get", null, true, ids, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<CreateResultEnum, string>> CreateAsync(CreateOptions? options, DVOUnitDTO unit)
        {
            return CreateAsync(options, unit, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.Dictionary<CreateResultEnum, string> Create(CreateOptions? options, DVOUnitDTO unit)
        {
            // Blocks the calling thread until the create request finishes; a faulted task rethrows
            // its exception here.
            return System.Threading.Tasks.Task.Run(async () => await CreateAsync(options, unit, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<CreateResultEnum, string>> CreateAsync(CreateOptions? options, DVOUnitDTO unit, System.Threading.CancellationToken cancellationToken)
        {
            // options is nullable here, and even a null value is placed in the pair array; how a
            // null pair is written is left to ApiRequest.
            return ApiRequest.SendAsync<System.Collections.Generic.Dictionary<CreateResultEnum, string>>(_httpClient, "POST", "api/explore/Create", new object[] { "options", options }, true, unit, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<CreateResultEnum, string>> CreateFromTemplateAsync(string templateObjectId, CreateOptions? options, DVOUnitDTO unit)
        {
            return CreateFromTemplateAsync(templateObjectId, options, unit, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.Dictionary<CreateResultEnum, string> CreateFromTemplate(string templateObjectId, CreateOptions? options, DVOUnitDTO unit)
        {
            return System.Threading.Tasks.Task.Run(async () => await CreateFromTemplateAsync(templateObjectId, options, unit, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.Dictionary<CreateResultEnum, string>> CreateFromTemplateAsync(string templateObjectId, CreateOptions? options, DVOUnitDTO unit, System.Threading.CancellationToken cancellationToken)
        {
            // Two pairs, templateObjectId then options, sit side by side in the same flat array;
            // each name string is directly followed by its value.
            return ApiRequest.SendAsync<System.Collections.Generic.Dictionary<CreateResultEnum, string>>(_httpClient, "POST", "api/explore/CreateFromTemplate", new object[] { "templateObjectId", templateObjectId, "options", options }, true, unit, cancellationToken);
        }

        public System.Threading.Tasks.Task<string> CopyAsync(string sourceObjectId, CreateMethod? method, CreateOptions? options, DVOUnitDTO unit)
        {
            return CopyAsync(sourceObjectId, method, options, unit, System.Threading.CancellationToken.None);
        }

        public string Copy(string sourceObjectId, CreateMethod? method, CreateOptions? options, DVOUnitDTO unit)
        {
            return System.Threading.Tasks.Task.Run(async () => await CopyAsync(sourceObjectId, method, options, unit, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<string> CopyAsync(string sourceObjectId, CreateMethod? method, CreateOptions? options, DVOUnitDTO unit, System.Threading.CancellationToken cancellationToken)
        {
            // Three query pairs, with the unit as body; the answer is read as a plain string.
            return ApiRequest.SendAsync<string>(_httpClient, "POST", "api/explore/Copy", new object[] { "sourceObjectId", sourceObjectId, "method", method, "options", options }, true, unit, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<FunctionResultDTO>> DeleteAsync(bool? blind, System.Collections.Generic.IEnumerable<string> ids)
        {
            return DeleteAsync(blind, ids, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<FunctionResultDTO> Delete(bool? blind, System.Collections.Generic.IEnumerable<string> ids)
        {
            // Returns the sequence as read from the response; ExploreClient copies it into an
            // array.
            return System.Threading.Tasks.Task.Run(async () => await DeleteAsync(blind, ids, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<FunctionResultDTO>> DeleteAsync(bool? blind, System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken)
        {
            // blind is the only query value; the ids travel in the body, so a long id list does
            // not lengthen the URL.
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<FunctionResultDTO>>(_httpClient, "POST", "api/explore/Delete", new object[] { "blind", blind }, true, ids, cancellationToken);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<FunctionResultDTO>> LockAsync(bool? @lock, bool? blind, System.Collections.Generic.IEnumerable<string> ids)
        {
            return LockAsync(@lock, blind, ids, System.Threading.CancellationToken.None);
        }

        public System.Collections.Generic.IEnumerable<FunctionResultDTO> Lock(bool? @lock, bool? blind, System.Collections.Generic.IEnumerable<string> ids)
        {
            return System.Threading.Tasks.Task.Run(async () => await LockAsync(@lock, blind, ids, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<FunctionResultDTO>> LockAsync(bool? @lock, bool? blind, System.Collections.Generic.IEnumerable<string> ids, System.Threading.CancellationToken cancellationToken)
        {
            // @lock only escapes the C# keyword for the argument; the pair name stays the plain
            // string "lock".
            return ApiRequest.SendAsync<System.Collections.Generic.IEnumerable<FunctionResultDTO>>(_httpClient, "POST", "api/explore/Lock", new object[] { "lock", @lock, "blind", blind }, true, ids, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateAsync(System.Collections.Generic.IEnumerable<DVOBaseDTO> dtos)
        {
            return UpdateAsync(dtos, System.Threading.CancellationToken.None);
        }

        public void Update(System.Collections.Generic.IEnumerable<DVOBaseDTO> dtos)
        {
            // There is no result to return, so the blocking call only waits; a faulted task still
            // rethrows here.
            System.Threading.Tasks.Task.Run(async () => await UpdateAsync(dtos, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateAsync(System.Collections.Generic.IEnumerable<DVOBaseDTO> dtos, System.Threading.CancellationToken cancellationToken)
        {
            // The non-generic SendAsync is used because the route answers with no body; the
            // returned task completes without a value.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/explore/Update", null, true, dtos, cancellationToken);
        }

        public System.Threading.Tasks.Task UpdateSelectiveAsync(System.Collections.Generic.IEnumerable<PropertyUpdateDTO> updates)
        {
            return UpdateSelectiveAsync(updates, System.Threading.CancellationToken.None);
        }

        public void UpdateSelective(System.Collections.Generic.IEnumerable<PropertyUpdateDTO> updates)
        {
            System.Threading.Tasks.Task.Run(async () => await UpdateSelectiveAsync(updates, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task UpdateSelectiveAsync(System.Collections.Generic.IEnumerable<PropertyUpdateDTO> updates, System.Threading.CancellationToken cancellationToken)
        {
            // Same shape as Update but a separate route whose body is a sequence of
            // PropertyUpdateDTO items.
            return ApiRequest.SendAsync(_httpClient, "POST", "api/explore/UpdateSelective", null, true, updates, cancellationToken);
        }

        public System.Threading.Tasks.Task<bool> ExecuteProcedureAsync(ExecuteProcedureDTO executeProcedureDto)
        {
            return ExecuteProcedureAsync(executeProcedureDto, System.Threading.CancellationToken.None);
        }

        public bool ExecuteProcedure(ExecuteProcedureDTO executeProcedureDto)
        {
            return System.Threading.Tasks.Task.Run(async () => await ExecuteProcedureAsync(executeProcedureDto, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<bool> ExecuteProcedureAsync(ExecuteProcedureDTO executeProcedureDto, System.Threading.CancellationToken cancellationToken)
        {
            // No query pairs; the whole DTO is the body and the answer is read as a bool.
            return ApiRequest.SendAsync<bool>(_httpClient, "POST", "api/explore/ExecuteProcedure", null, true, executeProcedureDto, cancellationToken);
        }

        public System.Threading.Tasks.Task<SuggestedVersionDTO> SuggestVersionAsync(VersionSetTo? setTo, System.Collections.Generic.IEnumerable<string> documentIds)
        {
            return SuggestVersionAsync(setTo, documentIds, System.Threading.CancellationToken.None);
        }

        public SuggestedVersionDTO SuggestVersion(VersionSetTo? setTo, System.Collections.Generic.IEnumerable<string> documentIds)
        {
            // The blocking form waits on the same token overload as the other operations.
            return System.Threading.Tasks.Task.Run(async () => await SuggestVersionAsync(setTo, documentIds, System.Threading.CancellationToken.None)).GetAwaiter().GetResult();
        }

        public System.Threading.Tasks.Task<SuggestedVersionDTO> SuggestVersionAsync(VersionSetTo? setTo, System.Collections.Generic.IEnumerable<string> documentIds, System.Threading.CancellationToken cancellationToken)
        {
            // setTo is the only query value and is still placed in the pair array when null, which
            // is what ExploreClient always passes.
            return ApiRequest.SendAsync<SuggestedVersionDTO>(_httpClient, "POST", "api/explore/SuggestVersion", new object[] { "setTo", setTo }, true, documentIds, cancellationToken);
        }
    }
}

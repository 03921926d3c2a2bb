/*
 * Turns each public method into one HTTP call on a fixed relative route: path values are escaped
 * into the route, optional filters become query pairs, and any body goes out as JSON. Each route
 * method calls SendAsync, or SendFileAsync for the session kill call, and both use
 * SendRequestAsync to build the request, send it and throw on a failed status. SendAsync reads the
 * whole answer and parses it with the shared JsonSettings, while SendFileAsync keeps the response
 * open and hands its stream on. The only instance state is the injected HttpClient, whose base
 * address and default headers every call shares.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Zalvavia.CoreServices.API.v5
{
    /// <summary>
    /// REST client of the core services (user management, settings, licence, sessions, translations).
    /// No API description is in the tree: the routes are chosen here, relative to the CoreServices base
    /// address, and the stand-in server in stubs/ZalvaviaServices answers the same. Bodies and results are
    /// JSON with camel-case names and enums as strings; a 204 answer gives null, another failure throws
    /// HttpRequestException.
    /// </summary>
    public class CoreServicesClient : ICoreServicesClient
    {
        /// <summary>
        /// Supplied by the caller and never disposed here. Routes are relative, so the client needs
        /// a BaseAddress; without one HttpClient rejects the relative request URI with
        /// InvalidOperationException. A base path without a trailing slash resolves api/v5/...
        /// beside its last segment rather than under it.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Keeps the given instance unchanged and does no null check, so a null client only
        /// surfaces as a NullReferenceException at the first request or at SetAuthorizationHeader.
        /// </summary>
        public CoreServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Static and shared by every instance, and used for request bodies, answer parsing and
        /// enum query values alike, so a change here affects all three. The camel-case strategy
        /// renames properties (ModuleCode becomes moduleCode) but leaves dictionary keys as given,
        /// because it does not process dictionary keys by default. The string enum converter writes
        /// EnumMember values, so UsmSearchModeDto.Wildcard becomes wildcard, while enums without
        /// them, such as ListSortDirection, keep the member name, e.g. Descending.
        /// </summary>
        public static JsonSerializerSettings JsonSettings { get; } = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            Converters = { new StringEnumConverter() }
        };

        /// <summary>
        /// Replaces the Authorization default header of the injected HttpClient, so it applies to
        /// every later request through that instance, including requests from other code that
        /// shares it. A null or empty scheme makes the AuthenticationHeaderValue constructor throw
        /// before anything is replaced.
        /// </summary>
        public void SetAuthorizationHeader(string scheme, string parameter)
        {
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(scheme, parameter);
        }

        // GET api/v5/changes/sync
        public Task<string> Changes_SyncAsync(CancellationToken cancellationToken = default) =>
            SendAsync<string>(HttpMethod.Get, "api/v5/changes/sync", null, cancellationToken);

        // GET api/v5/changes/audittrail
        public Task<UsmAuditTrailReportDto> Changes_GetAuditTrailAsync(DateTimeOffset? from = default, DateTimeOffset? to = default, int? actingUserId = default,
            IEnumerable<int> userIds = default, IEnumerable<int> groupIds = default, IEnumerable<int> roleIds = default,
            IEnumerable<UsmEventOperationDto> operations = default, int? pageSize = default, int? pageNum = default, string orderBy = default, bool? ascending = default,
            CancellationToken cancellationToken = default) =>
            SendAsync<UsmAuditTrailReportDto>(HttpMethod.Get, "api/v5/changes/audittrail", null, cancellationToken, ("from", from), ("to", to), ("actingUserId", actingUserId),
                ("userIds", userIds), ("groupIds", groupIds), ("roleIds", roleIds), ("operations", operations), ("pageSize", pageSize), ("pageNum", pageNum), ("orderBy", orderBy), ("ascending", ascending));

        // GET api/v5/groups
        public Task<ICollection<GroupDto>> Groups_GetAllAsync(string name = null, string description = null, bool? deleted = default, UsmSearchModeDto? mode = default, int? maxResults = default,
            CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<GroupDto>>(HttpMethod.Get, "api/v5/groups", null, cancellationToken, ("name", name), ("description", description), ("deleted", deleted), ("mode", mode), ("maxResults", maxResults));

        // POST api/v5/groups
        public Task<GroupDto> Groups_PostAsync(GroupUpdateDto groupUpdate, CancellationToken cancellationToken = default) =>
            SendAsync<GroupDto>(HttpMethod.Post, "api/v5/groups", groupUpdate, cancellationToken);

        // GET api/v5/groups/{id}
        public Task<GroupDto> Groups_GetAsync(int id, bool? resolveUsers = default, CancellationToken cancellationToken = default) =>
            SendAsync<GroupDto>(HttpMethod.Get, $"api/v5/groups/{id}", null, cancellationToken, ("resolveUsers", resolveUsers));

        // PUT api/v5/groups/{id}
        public Task<GroupDto> Groups_PutAsync(int id, GroupUpdateDto groupUpdate, CancellationToken cancellationToken = default) =>
            SendAsync<GroupDto>(HttpMethod.Put, $"api/v5/groups/{id}", groupUpdate, cancellationToken);

        // DELETE api/v5/groups/{id}
        public Task<GroupDto> Groups_DeleteAsync(int id, bool? revert = default, CancellationToken cancellationToken = default) =>
            SendAsync<GroupDto>(HttpMethod.Delete, $"api/v5/groups/{id}", null, cancellationToken, ("revert", revert));

        // GET api/v5/roles
        public Task<ICollection<RoleDto>> Roles_GetAllAsync(string name = null, string description = default, bool? deleted = default, UsmSearchModeDto? mode = default, int? maxResults = default, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<RoleDto>>(HttpMethod.Get, "api/v5/roles", null, cancellationToken, ("name", name), ("description", description), ("deleted", deleted), ("mode", mode), ("maxResults", maxResults));

        // POST api/v5/roles
        public Task<RoleDto> Roles_PostAsync(RoleUpdateDto roleUpdate, CancellationToken cancellationToken = default) =>
            SendAsync<RoleDto>(HttpMethod.Post, "api/v5/roles", roleUpdate, cancellationToken);

        // GET api/v5/roles/{id}
        public Task<RoleDto> Roles_GetAsync(int id, bool? resolveUsers = default, CancellationToken cancellationToken = default) =>
            SendAsync<RoleDto>(HttpMethod.Get, $"api/v5/roles/{id}", null, cancellationToken, ("resolveUsers", resolveUsers));

        // PUT api/v5/roles/{id}
        public Task<RoleDto> Roles_PutAsync(RoleUpdateDto roleUpdate, int id, CancellationToken cancellationToken = default) =>
            SendAsync<RoleDto>(HttpMethod.Put, $"api/v5/roles/{id}", roleUpdate, cancellationToken);

        // DELETE api/v5/roles/{id}
        public Task<RoleDto> Roles_DeleteAsync(int id, bool? revert = default, CancellationToken cancellationToken = default) =>
            SendAsync<RoleDto>(HttpMethod.Delete, $"api/v5/roles/{id}", null, cancellationToken, ("revert", revert));

        // GET api/v5/users
        public Task<ICollection<UserInfoDto>> Users_GetAllAsync(string name = null, string description = default, bool? deleted = default, bool? locked = default,
            string email = default, string department = default, IEnumerable<int> groupIds = default, IEnumerable<int> roleIds = default,
            UsmSearchModeDto? mode = default, int? maxResults = default, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<UserInfoDto>>(HttpMethod.Get, "api/v5/users", null, cancellationToken, ("name", name), ("description", description), ("deleted", deleted), ("locked", locked),
                ("email", email), ("department", department), ("groupIds", groupIds), ("roleIds", roleIds), ("mode", mode), ("maxResults", maxResults));

        // POST api/v5/users
        public Task<UserDto> Users_PostAsync(UserUpdateDto userUpdate, CancellationToken cancellationToken = default) =>
            SendAsync<UserDto>(HttpMethod.Post, "api/v5/users", userUpdate, cancellationToken);

        // GET api/v5/users/{id}
        public Task<UserInfoDto> Users_GetAsync(int id, CancellationToken cancellationToken = default) =>
            SendAsync<UserInfoDto>(HttpMethod.Get, $"api/v5/users/{id}", null, cancellationToken);

        // PUT api/v5/users/{id}
        public Task<UserDto> Users_PutAsync(int id, UserUpdateDto userUpdate, CancellationToken cancellationToken = default) =>
            SendAsync<UserDto>(HttpMethod.Put, $"api/v5/users/{id}", userUpdate, cancellationToken);

        // DELETE api/v5/users/{id}
        public Task<UserDto> Users_DeleteAsync(int id, bool? revert = default, CancellationToken cancellationToken = default) =>
            SendAsync<UserDto>(HttpMethod.Delete, $"api/v5/users/{id}", null, cancellationToken, ("revert", revert));

        // GET api/v5/users/{id}/detailed
        public Task<UserDto> Users_GetDetailedAsync(int id, CancellationToken cancellationToken = default) =>
            SendAsync<UserDto>(HttpMethod.Get, $"api/v5/users/{id}/detailed", null, cancellationToken);

        // GET api/v5/users/{id}/groups
        public Task<ICollection<UsmSubjectIdDto>> Users_GetGroupsAsync(int id, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<UsmSubjectIdDto>>(HttpMethod.Get, $"api/v5/users/{id}/groups", null, cancellationToken);

        // POST api/v5/users/{id}/groups
        public Task Users_PostGroupsAsync(int id, IEnumerable<int> groupIds, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v5/users/{id}/groups", groupIds, cancellationToken);

        // GET api/v5/users/{id}/roles
        public Task<ICollection<UsmSubjectIdDto>> Users_GetRolesAsync(int id, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<UsmSubjectIdDto>>(HttpMethod.Get, $"api/v5/users/{id}/roles", null, cancellationToken);

        // POST api/v5/users/{id}/roles
        public Task Users_PostRolesAsync(int id, IEnumerable<int> roleIds, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v5/users/{id}/roles", roleIds, cancellationToken);

        // POST api/v5/users/{id}/lock
        public Task Users_LockAsync(int id, bool? @lock = default, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v5/users/{id}/lock", null, cancellationToken, ("lock", @lock));

        // POST api/v5/sendmail
        public Task<int> SendMail_PostAsync(SendMailDto dto, CancellationToken cancellationToken = default) =>
            SendAsync<int>(HttpMethod.Post, "api/v5/sendmail", dto, cancellationToken);

        // GET api/v5/eventlog
        public Task<EventLogWrapperDto> EventLog_GetAllAsync(DateTimeOffset? fromTime = default, DateTimeOffset? toTime = default, bool? bIncludeAcknowledged = default, EventSeverityDto? severity = default,
            string filterCode = null, string filterParams = null, string filterAckText = null, string filterAckUser = null, string filterHost = null, string filterUser = null,
            int? pageSize = default, int? pageIndex = default, string orderBy = default, ListSortDirection? direction = default,
            CancellationToken cancellationToken = default) =>
            SendAsync<EventLogWrapperDto>(HttpMethod.Get, "api/v5/eventlog", null, cancellationToken, ("fromTime", fromTime), ("toTime", toTime), ("bIncludeAcknowledged", bIncludeAcknowledged),
                ("severity", severity), ("filterCode", filterCode), ("filterParams", filterParams), ("filterAckText", filterAckText), ("filterAckUser", filterAckUser), ("filterHost", filterHost),
                ("filterUser", filterUser), ("pageSize", pageSize), ("pageIndex", pageIndex), ("orderBy", orderBy), ("direction", direction));

        // POST api/v5/eventlog
        public Task EventLog_PostAsync(EventLogCreateDto dto, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, "api/v5/eventlog", dto, cancellationToken);

        // POST api/v5/eventlog/{eventId}/ack
        public Task EventLog_AcknowledgeAsync(int eventId, string text, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Post, $"api/v5/eventlog/{eventId}/ack", null, cancellationToken, ("text", text));

        // GET api/v5/eventlog/{eventId}/ack
        public Task<ICollection<EventLogAckDto>> EventLog_GetAcknowledgementsAsync(int eventId, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<EventLogAckDto>>(HttpMethod.Get, $"api/v5/eventlog/{eventId}/ack", null, cancellationToken);

        // GET api/v5/subscriptions
        public Task<ICollection<SubscriptionDto>> Subscriptions_GetAllAsync(CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<SubscriptionDto>>(HttpMethod.Get, "api/v5/subscriptions", null, cancellationToken);

        // POST api/v5/subscriptions
        public Task<SubscriptionDto> Subscriptions_AddAsync(SubscriptionUpdateDto subscriptionDto, CancellationToken cancellationToken = default) =>
            SendAsync<SubscriptionDto>(HttpMethod.Post, "api/v5/subscriptions", subscriptionDto, cancellationToken);

        // GET api/v5/subscriptions/{id}
        public Task<SubscriptionDto> Subscriptions_GetAsync(int id, CancellationToken cancellationToken = default) =>
            SendAsync<SubscriptionDto>(HttpMethod.Get, $"api/v5/subscriptions/{id}", null, cancellationToken);

        // PUT api/v5/subscriptions/{id}
        public Task<SubscriptionDto> Subscriptions_UpdateAsync(int id, SubscriptionUpdateDto subscriptionDto, CancellationToken cancellationToken = default) =>
            SendAsync<SubscriptionDto>(HttpMethod.Put, $"api/v5/subscriptions/{id}", subscriptionDto, cancellationToken);

        // DELETE api/v5/subscriptions/{id}
        public Task<SubscriptionDto> Subscriptions_DeleteAsync(int id, CancellationToken cancellationToken = default) =>
            SendAsync<SubscriptionDto>(HttpMethod.Delete, $"api/v5/subscriptions/{id}", null, cancellationToken);

        // GET api/v5/license/concurrent
        public Task<ICollection<LicenseLevelUsageDto>> License_GetConcurrentAsync(CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<LicenseLevelUsageDto>>(HttpMethod.Get, "api/v5/license/concurrent", null, cancellationToken);

        // GET api/v5/license/named
        public Task<ICollection<LicenseLevelUsageDto>> License_GetNamedAsync(CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<LicenseLevelUsageDto>>(HttpMethod.Get, "api/v5/license/named", null, cancellationToken);

        // GET api/v5/license/named/valid
        public Task<bool> License_GetNamedValidAsync(CancellationToken cancellationToken = default) =>
            SendAsync<bool>(HttpMethod.Get, "api/v5/license/named/valid", null, cancellationToken);

        // GET api/v5/databaseinfo
        public Task<string> DatabaseInfo_GetAsync(CancellationToken cancellationToken = default) =>
            SendAsync<string>(HttpMethod.Get, "api/v5/databaseinfo", null, cancellationToken);

        // GET api/v5/licenseinfo
        public Task<IDictionary<string, string>> LicenseInfo_GetAsync(CancellationToken cancellationToken = default) =>
            SendAsync<IDictionary<string, string>>(HttpMethod.Get, "api/v5/licenseinfo", null, cancellationToken);

        // GET api/v5/sessions/active
        public Task<ICollection<SessionDto>> Sessions_GetActiveSessionsAsync(int? userId = null, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<SessionDto>>(HttpMethod.Get, "api/v5/sessions/active", null, cancellationToken, ("userId", userId));

        // DELETE api/v5/sessions
        public Task<FileResponse> Sessions_KillSessionsAsync(string sessionId = null, int? userId = null, CancellationToken cancellationToken = default) =>
            SendFileAsync(HttpMethod.Delete, "api/v5/sessions", cancellationToken, ("sessionId", sessionId), ("userId", userId));

        // GET api/v5/sessions/established
        public Task<PagedEstablishedSessionsDto> Sessions_GetEstablishedAsync(DateTimeOffset? from = default, DateTimeOffset? to = default, IEnumerable<int> userId = default, string host = default, string address = default, string info = default,
            int? pageSize = default, int? pageNum = default, string orderBy = default, bool? ascending = default,
            CancellationToken cancellationToken = default) =>
            SendAsync<PagedEstablishedSessionsDto>(HttpMethod.Get, "api/v5/sessions/established", null, cancellationToken, ("from", from), ("to", to), ("userId", userId), ("host", host),
                ("address", address), ("info", info), ("pageSize", pageSize), ("pageNum", pageNum), ("orderBy", orderBy), ("ascending", ascending));

        // GET api/v5/sessions/rejected
        public Task<PagedRejectedSessionsDto> Sessions_GetRejectedAsync(DateTimeOffset? from = default, DateTimeOffset? to = default, IEnumerable<int> userId = default, string host = default, string address = default,
            SessionRejectionReasonDto? reason = default, string info = default,
            int? pageSize = default, int? pageNum = default, string orderBy = default, bool? ascending = default,
            CancellationToken cancellationToken = default) =>
            SendAsync<PagedRejectedSessionsDto>(HttpMethod.Get, "api/v5/sessions/rejected", null, cancellationToken, ("from", from), ("to", to), ("userId", userId), ("host", host),
                ("address", address), ("reason", reason), ("info", info), ("pageSize", pageSize), ("pageNum", pageNum), ("orderBy", orderBy), ("ascending", ascending));

        // GET api/v5/modules
        public Task<ICollection<ModuleDto>> ModuleInfo_GetModulesAsync(CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<ModuleDto>>(HttpMethod.Get, "api/v5/modules", null, cancellationToken);

        // GET api/v5/modules/{code}/functions
        public Task<ICollection<FunctionDto>> ModuleInfo_GetFunctionsAsync(string code, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<FunctionDto>>(HttpMethod.Get, $"api/v5/modules/{Uri.EscapeDataString(code)}/functions", null, cancellationToken);

        // GET api/v5/modules/{code}/attributes/user
        public Task<ICollection<UsmAttributeDto2>> ModuleInfo_GetUserAttributesAsync(string code, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<UsmAttributeDto2>>(HttpMethod.Get, $"api/v5/modules/{Uri.EscapeDataString(code)}/attributes/user", null, cancellationToken);

        // GET api/v5/modules/{code}/attributes/role
        public Task<ICollection<UsmAttributeDto2>> ModuleInfo_GetRoleAttributesAsync(string code, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<UsmAttributeDto2>>(HttpMethod.Get, $"api/v5/modules/{Uri.EscapeDataString(code)}/attributes/role", null, cancellationToken);

        // GET api/v5/modules/{code}/attributes/group
        public Task<ICollection<UsmAttributeDto2>> ModuleInfo_GetGroupAttributesAsync(string code, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<UsmAttributeDto2>>(HttpMethod.Get, $"api/v5/modules/{Uri.EscapeDataString(code)}/attributes/group", null, cancellationToken);

        // GET api/v5/modules/{code}/dictionaries
        public Task<ICollection<KeyValuePairOfStringAndString>> ModuleInfo_GetAttributeDictionariesAsync(string code, string dictionaryKey = null, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<KeyValuePairOfStringAndString>>(HttpMethod.Get, $"api/v5/modules/{Uri.EscapeDataString(code)}/dictionaries", null, cancellationToken, ("dictionaryKey", dictionaryKey));

        // GET api/v5/translations
        public Task<ICollection<string>> Translations_GetResourceNamesAsync(string moduleCode = null, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<string>>(HttpMethod.Get, "api/v5/translations", null, cancellationToken, ("moduleCode", moduleCode));

        // GET api/v5/translations/{resourceName}
        public Task<ICollection<string>> Translations_GetLanguagesAsync(string resourceName, string moduleCode = null, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<string>>(HttpMethod.Get, $"api/v5/translations/{Uri.EscapeDataString(resourceName)}", null, cancellationToken, ("moduleCode", moduleCode));

        // GET api/v5/translations/{resourceName}/{language}
        public Task<IDictionary<string, string>> Translations_GetDictionaryAsync(string resourceName, string language, string moduleCode = null, CancellationToken cancellationToken = default) =>
            SendAsync<IDictionary<string, string>>(HttpMethod.Get, $"api/v5/translations/{Uri.EscapeDataString(resourceName)}/{Uri.EscapeDataString(language)}", null, cancellationToken, ("moduleCode", moduleCode));

        // GET api/v5/usersettings/{application}
        public Task<IDictionary<string, string>> UserSettings_GetAsync(string application, string key = null, int? userId = null, CancellationToken cancellationToken = default) =>
            SendAsync<IDictionary<string, string>>(HttpMethod.Get, $"api/v5/usersettings/{Uri.EscapeDataString(application)}", null, cancellationToken, ("key", key), ("userId", userId));

        // PUT api/v5/usersettings/{application}
        public Task UserSettings_PutAsync(string application, IDictionary<string, string> settings, int? userId = null, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Put, $"api/v5/usersettings/{Uri.EscapeDataString(application)}", settings, cancellationToken, ("userId", userId));

        // DELETE api/v5/usersettings/{application}
        public Task UserSettings_DeleteAsync(string application, string key = null, int? userId = null, CancellationToken cancellationToken = default) =>
            SendAsync<object>(HttpMethod.Delete, $"api/v5/usersettings/{Uri.EscapeDataString(application)}", null, cancellationToken, ("key", key), ("userId", userId));

        // GET api/v5/useruisettings
        public Task<UserUiSettingsDto> UserUiSettings_GetAsync(int? userId = default, CancellationToken cancellationToken = default) =>
            SendAsync<UserUiSettingsDto>(HttpMethod.Get, "api/v5/useruisettings", null, cancellationToken, ("userId", userId));

        // PUT api/v5/useruisettings
        public Task<UserUiSettingsDto> UserUiSettings_SetAsync(UserUiSettingsDto dto, CancellationToken cancellationToken = default) =>
            SendAsync<UserUiSettingsDto>(HttpMethod.Put, "api/v5/useruisettings", dto, cancellationToken);

        // GET api/v5/useruisettings/languages
        public Task<ICollection<CultureInfoDto>> UserUiSettings_GetUiLanguagesAsync(CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<CultureInfoDto>>(HttpMethod.Get, "api/v5/useruisettings/languages", null, cancellationToken);

        // GET api/v5/useruisettings/regionalformats
        public Task<ICollection<CultureInfoDto>> UserUiSettings_GetRegionalFormatsAsync(CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<CultureInfoDto>>(HttpMethod.Get, "api/v5/useruisettings/regionalformats", null, cancellationToken);

        /// <summary>
        /// T decides what an empty answer looks like: a 204 or an empty body yields default(T).
        /// SendMail_PostAsync then returns 0 and License_GetNamedValidAsync returns false, which
        /// cannot be told apart from a real 0 or false, while reference results come back null.
        /// Methods typed as plain Task use T = object, so any body they receive is parsed and then
        /// dropped.
        /// </summary>
        private async Task<T> SendAsync<T>(HttpMethod method, string route, object body, CancellationToken cancellationToken, params (string Name, object Value)[] query)
        {
            // The using disposes the response once its text is read. Failed statuses never get
            // here, because SendRequestAsync has already thrown for them.
            using (var response = await SendRequestAsync(method, route, body, cancellationToken, query).ConfigureAwait(false))
            {
                // Reads the whole body, although the request only waited for headers. A response
                // without content gives null text, which the next line treats as empty.
                var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // 204 is tested first because it counts as success and has no body to parse.
                // Otherwise the text is parsed as JSON with the shared settings, so a group answer
                // {"id":7,"name":"Ops"} fills Id 7 and Name Ops. A string result, as in
                // Changes_SyncAsync or DatabaseInfo_GetAsync, must arrive as a quoted JSON string,
                // since bare text is not JSON. Malformed JSON makes DeserializeObject throw rather
                // than return default.
                return response.StatusCode == HttpStatusCode.NoContent || string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, JsonSettings);
            }
        }

        /// <summary>
        /// Unlike SendAsync this has no using: the response is not disposed here but handed to the
        /// FileResponse together with its body stream, so the connection behind it stays open
        /// beyond this method.
        /// </summary>
        private async Task<FileResponse> SendFileAsync(HttpMethod method, string route, CancellationToken cancellationToken, params (string Name, object Value)[] query)
        {
            // No body is sent. A failed status has already been thrown, with its response
            // disposed, before this returns.
            var response = await SendRequestAsync(method, route, null, cancellationToken, query).ConfigureAwait(false);
            // Merges response headers and content headers into one lookup keyed by header name,
            // each key holding all of that header's values. ToDictionary throws if the same name
            // came from both collections.
            var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => h.Value);
            // The status goes in as its number, e.g. 200 or 204. Because the request waited only
            // for headers, this stream reads the body from the connection as it arrives.
            return new FileResponse((int)response.StatusCode, headers, await response.Content.ReadAsStreamAsync().ConfigureAwait(false), response);
        }

        /// <summary>
        /// Sends the request; a failed answer is disposed and thrown as HttpRequestException.
        /// </summary>
        private async Task<HttpResponseMessage> SendRequestAsync(HttpMethod method, string route, object body, CancellationToken cancellationToken, (string Name, object Value)[] query)
        {
            // The request is disposed when this block ends, which also disposes its body content;
            // the response is not disposed and outlives the block. The query string is appended to
            // the relative route, e.g. api/v5/groups?name=ops%20team&mode=wildcard.
            using (var request = new HttpRequestMessage(method, route + QueryString(query)))
            {
                // A null body, whether from a GET or from a null argument such as a null
                // groupUpdate, sends no content at all. An empty list is not null and goes out as
                // [].
                if (body != null)
                {
                    // Serialized with the same settings used to parse answers, so property names
                    // go out camel-cased and enums by their JSON names.
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");
                }

                // ResponseHeadersRead returns as soon as the headers arrive and leaves the body
                // unread, so SendFileAsync can stream it while SendAsync reads it in full. The
                // token covers only this send, not the later body reads.
                var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                // Any status outside 200–299 fails here, including a 3xx that the handler did not
                // follow. A 204 passes as success.
                if (!response.IsSuccessStatusCode)
                {
                    // The error body is read before disposal so it can go into the exception
                    // message, e.g. "GET … answered 404 Not Found:" followed by the server's text.
                    var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Disposed before throwing, because the caller never receives this response
                    // and so could not release it.
                    response.Dispose();
                    // Callers get only an HttpRequestException carrying the method, request URI,
                    // status number, reason phrase and body in its message; the status code is not
                    // exposed as a separate value.
                    throw new HttpRequestException($"{method} {request.RequestUri} answered {(int)response.StatusCode} {response.ReasonPhrase}: {text}");
                }

                // Ownership passes to the caller. SendAsync disposes the response, and
                // SendFileAsync hands it on; the enclosing using disposes only the request.
                return response;
            }
        }

        /// <summary>
        /// Null values are left out; a collection gives the name once per item; dates go in round-trip
        /// form, enums by their JSON names.
        /// </summary>
        private static string QueryString((string Name, object Value)[] query)
        {
            // Pairs are written in the order given, which is the order the route method lists its
            // parameters. In Changes_GetAuditTrailAsync with userIds [1, 2], pageSize 50 and
            // everything else null, the result is ?userIds=1&userIds=2&pageSize=50.
            var parts = new List<string>();
            foreach (var (name, value) in query)
            {
                // string is excluded because it is itself an IEnumerable of char and would
                // otherwise become one pair per character. Any other enumerable, such as
                // IEnumerable<int> or IEnumerable<UsmEventOperationDto>, is expanded item by item.
                // A null value and an empty list both yield no pair, so the server cannot tell
                // them apart.
                var values = value is IEnumerable list && !(value is string) ? list.Cast<object>() : new[] { value };
                // Nulls are dropped per item, so a list [3, null] yields only the 3. Names come
                // from the literals in the route methods and are not escaped. Values are escaped,
                // so the text "needs review" is sent as needs%20review and an offset +02:00 as
                // %2B02%3A00, which keeps the plus from being read as a space.
                parts.AddRange(values.Where(v => v != null).Select(v => name + "=" + Uri.EscapeDataString(QueryValue(v))));
            }

            // With no surviving pair the result is an empty string, so the route is sent without a
            // trailing ?. Otherwise the pairs are joined with & after a single ?.
            return parts.Count == 0 ? string.Empty : "?" + string.Join("&", parts);
        }

        /// <summary>
        /// Nullable arguments arrive boxed as their underlying type, so bool? true is a bool here
        /// and int? 5 falls through to the last case as 5. DateTimeOffset uses the round-trip o
        /// form, which keeps fractional seconds and the offset. bool is written in lower case
        /// because Convert.ToString would give True. An enum goes through the JSON settings and is
        /// stripped of its quotes: UsmSearchModeDto.Exact serializes as "exact" and is sent as
        /// exact. The invariant culture keeps numbers free of a local decimal comma.
        /// </summary>
        private static string QueryValue(object value) =>
            value is DateTimeOffset date ? date.ToString("o", CultureInfo.InvariantCulture)
            : value is bool flag ? (flag ? "true" : "false")
            : value is Enum ? JsonConvert.SerializeObject(value, JsonSettings).Trim('"')
            : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

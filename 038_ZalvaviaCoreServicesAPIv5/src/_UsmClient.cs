using Zalvavia.CoreServices.API.v5;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvavia.CoreServices.API.v5
{
    /// <summary>
    /// Represents a session rejection reason in form returned by API.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.15.10.0 (NJsonSchema v10.6.10.0 (Newtonsoft.Json v11.0.0.0))")]
    public enum SessionRejectionReasonDto : int
    {
        [EnumMember(Value = "invalidCredentials")]
        InvalidCredentials = 0,
        [EnumMember(Value = "wrongPassword")]
        WrongPassword = 1,
        [EnumMember(Value = "noLicenseAvailable")]
        NoLicenseAvailable = 2,
        [EnumMember(Value = "maxSessionsReached")]
        MaxSessionsReached = 3,
        [EnumMember(Value = "userLocked")]
        UserLocked = 4,
        [EnumMember(Value = "passwordChangeRequired")]
        PasswordChangeRequired = 5,
        [EnumMember(Value = "disabledLoginMethod")]
        DisabledLoginMethod = 6,
        [EnumMember(Value = "wrongLoginMethod")]
        WrongLoginMethod = 7,
        [EnumMember(Value = "unexpectedError")]
        UnexpectedError = 8,
    }

    /// <summary>
    /// Interface for generated client classes.
    /// </summary>
    public partial interface ICoreServicesClient
    {
        /// <summary>
        /// Gets the synchronization data containing all changes.
        /// </summary>
        /// <returns>
        /// Returns just a string due to NSwag issue that generated client has classes CardMetadata and CardMetadataViewModel 
        /// as inherited classes of ApiClientBase.
        /// The JSON is always in Newtonsoft.Json.Linq.JToken form.
        /// </returns>
        Task<string> Changes_SyncAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <summary>
        /// Queries audit trail records of the user management.
        /// </summary>
        /// <param name="from">From timestamp. If not set, only events since last hour are returned.</param>
        /// <param name="to">To timestamp, if not set, [from] and next hour is used.</param>
        /// <param name="actingUserId">Acting user.</param>
        /// <param name="userIds">Empty collection is converted into null.</param>
        /// <param name="groupIds">Empty collection is converted into null.</param>
        /// <param name="roleIds">Empty collection is converted into null.</param>
        /// <param name="operations">Empty collection is converted into null.</param>
        /// <param name="pageSize">Default is 500</param>
        /// <param name="pageNum">Default is 1</param>
        /// <param name="orderBy">Default is Id.</param>
        /// <param name="ascending">Default is false.</param>
        /// <returns>
        /// List of audit trail records.
        /// </returns>
        Task<UsmAuditTrailReportDto> Changes_GetAuditTrailAsync(
            DateTimeOffset? from = default, DateTimeOffset? to = default, int? actingUserId = default,
            IEnumerable<int>? userIds = default, IEnumerable<int>? groupIds = default, IEnumerable<int>? roleIds = default,
            IEnumerable<UsmEventOperationDto>? operations = default, int? pageSize = default, int? pageNum = default, string? orderBy = default, bool? ascending = default,
            CancellationToken cancellationToken = default);
    
        /// <summary>
        /// Gets a list of groups.
        /// </summary>
        /// <param name="name">Assumes "*" characters for any character ranges. Ignored is null or empty.</param>
        /// <param name="description">Assumes "*" characters for any character ranges. Ignored is null or empty.</param>
        /// <param name="deleted">If flag is set to true, also soft-deleted groups are included.</param>
        /// <param name="mode">Mode of search. Full group property only applies.</param>
        /// <param name="maxResults">Limits number of returned records. Does not apply to full group.</param>
        /// <returns>
        /// List of groups.
        /// </returns>
        Task<ICollection<GroupDto>?> Groups_GetAllAsync(
            string? name = null, string? description = null, bool? deleted = default, UsmSearchModeDto? mode = default, int? maxResults = default, 
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a new group.
        /// </summary>
        /// <param name="groupUpdate">The source update object.</param>
        /// <returns>
        /// Full group object.
        /// </returns>
        Task<GroupDto?> Groups_PostAsync(GroupUpdateDto groupUpdate, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a full group detail.
        /// </summary>
        /// <param name="id">Group identifier.</param>
        /// <param name="resolveUsers">If set to true, the members list will contain also id, username and displayName of the user.</param>
        /// <returns>
        /// Full group object.
        /// </returns>
        Task<GroupDto?> Groups_GetAsync(int id, bool? resolveUsers = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// Modifies a group.
        /// </summary>
        /// <param name="id">Group identifier.</param>
        /// <param name="groupUpdate">The source update object.</param>
        /// <returns>
        /// Updated group.
        /// </returns>
        Task<GroupDto?> Groups_PutAsync(int id, GroupUpdateDto groupUpdate, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a group.
        /// </summary>
        /// <param name="id">Group identifier.</param>
        /// <param name="revert">If true, the soft-deleted group is restored. Otherwise, it is permanently deleted.</param>
        /// <returns>
        /// Deleted/Reverted group object.
        /// </returns>
        Task<GroupDto?> Groups_DeleteAsync(int id, bool? revert = default, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets a list of roles.
        /// </summary>
        /// <param name="name">Assumes "*" characters for any character ranges. Ignored is null or empty.</param>
        /// <param name="description">Assumes "*" characters for any character ranges. Ignored is null or empty.</param>
        /// <param name="deleted">If flag is set to true, also soft-deleted roles are included.</param>
        /// <param name="mode">Mode of search. Full role property only applies.</param>
        /// <param name="maxResults">Limits number of returned records. Does not apply to full role.</param>
        /// <returns>
        /// List of roles.
        /// </returns>
        Task<ICollection<RoleDto>?> Roles_GetAllAsync(string? name = null, string? description = default, bool? deleted = default, UsmSearchModeDto? mode = default, int? maxResults = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a new role.
        /// </summary>
        /// <param name="roleUpdate">The source update object.</param>
        /// <returns>
        /// Full role object.
        /// </returns>
        Task<RoleDto?> Roles_PostAsync(RoleUpdateDto roleUpdate, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a full role detail.
        /// </summary>
        /// <param name="id">Role identifier.</param>
        /// <param name="resolveUsers">If set to true, the members list will contain also id, username and displayName of the user.</param>
        /// <returns>
        /// Full role object.
        /// </returns>
        Task<RoleDto?> Roles_GetAsync(int id, bool? resolveUsers = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// Modifies a role.
        /// </summary>
        /// <param name="roleUpdate">The source update object.</param>
        /// <param name="id">Role identifier.</param>
        /// <returns>
        /// Updated role.
        /// </returns>
        Task<RoleDto?> Roles_PutAsync(RoleUpdateDto roleUpdate, int id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a role.
        /// </summary>
        /// <param name="id">Role identifier.</param>
        /// <param name="revert">If true, the soft-deleted role is restored. Otherwise, it is permanently deleted.</param>
        /// <returns>
        /// Deleted/Reverted role object.
        /// </returns>
        Task<RoleDto?> Roles_DeleteAsync(int id, bool? revert = default, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets a list of users.
        /// </summary>
        /// <param name="name">Assumes "*" characters for any character ranges. Ignored is null or empty.</param>
        /// <param name="description">Assumes "*" characters for any character ranges. Ignored is null or empty.</param>
        /// <param name="deleted">If flag is set to true, also soft-deleted users are included.</param>
        /// <param name="locked">If flag is set to true, only locked users are included.</param>
        /// <param name="email">Filter on e-mail address. Ignored if null or empty.</param>
        /// <param name="department">Filter on department. Ignored if null or empty.</param>
        /// <param name="groupIds">Only users belonging to one of the given groups will be returned.</param>
        /// <param name="roleIds">Only users belonging to one of the given roles will be returned.</param>
        /// <param name="mode">Mode of search. Full user property only applies.</param>
        /// <param name="maxResults">Limits number of returned records. Does not apply to full user.</param>
        /// <returns>
        /// List of users.
        /// </returns>
        Task<ICollection<UserInfoDto>?> Users_GetAllAsync(
            string? name = null, string? description = default, bool? deleted = default, bool? locked = default,
            string? email = default, string? department = default,
            IEnumerable<int>? groupIds = default, IEnumerable<int>? roleIds = default, 
            UsmSearchModeDto? mode = default, int? maxResults = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a new user.
        /// </summary>
        /// <param name="userUpdate">User update.</param>
        /// <returns>
        /// The newly created user.
        /// </returns>
        Task<UserDto?> Users_PostAsync(UserUpdateDto userUpdate, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets detailed information for user including its groups and roles.
        /// </summary>
        /// <param name="id">User identifier.</param>
        /// <returns>
        /// User information.
        /// </returns>
        Task<UserInfoDto?> Users_GetAsync(int id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Modifies a user.
        /// </summary>
        /// <param name="id">User identifier.</param>
        /// <param name="userUpdate">User update.</param>
        /// <returns>
        /// Updated user.
        /// </returns>
        Task<UserDto?> Users_PutAsync(int id, UserUpdateDto userUpdate, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a user.
        /// </summary>
        /// <param name="id">User identifier.</param>
        /// <param name="revert">If true, the soft-deleted user is restored. Otherwise, it is permanently deleted.</param>
        /// <returns>
        /// User state.
        /// </returns>
        Task<UserDto?> Users_DeleteAsync(int id, bool? revert = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets detailed information for user including its groups and roles.
        /// </summary>
        /// <param name="id">User identifier.</param>
        /// <returns>
        /// The user.
        /// </returns>
        Task<UserDto?> Users_GetDetailedAsync(int id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets list of groups, a user belongs to.
        /// </summary>
        /// <param name="id">User identifier.</param>
        /// <returns>
        /// List of groups.
        /// </returns>
        Task<ICollection<UsmSubjectIdDto>?> Users_GetGroupsAsync(int id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets groups, a user belongs to.
        /// </summary>
        /// <param name="id">User identifier.</param>
        /// <param name="groupIds">Collection of group identifiers.</param>
        Task Users_PostGroupsAsync(int id, IEnumerable<int>? groupIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets list of roles, a user belongs to.
        /// </summary>
        /// <param name="id">User identifier.</param>
        /// <returns>
        /// List of roles.
        /// </returns>
        Task<ICollection<UsmSubjectIdDto>?> Users_GetRolesAsync(int id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sets roles, a user belongs to.
        /// </summary>
        /// <param name="id">User identifier.</param>
        /// <param name="roleIds">Collection of role identifiers.</param>
        Task Users_PostRolesAsync(int id, IEnumerable<int>? roleIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// Locks or unlocks a user given by id.
        /// </summary>
        /// <param name="id">User identifier.</param>
        /// <param name="lock">If set to true, user is locked; otherwise unlocked.</param>
        Task Users_LockAsync(int id, bool? @lock = default, CancellationToken cancellationToken = default);


        /// <summary>
        /// Sends e-mail message.
        /// </summary>
        /// <param name="dto">E-mail message information.</param>
        /// <returns>
        /// The new row ID, if greater than 0.
        /// </returns>
        Task<int> SendMail_PostAsync(SendMailDto dto, CancellationToken cancellationToken = default);


        /// <summary>
        /// Retrieves data from the Event Log. All parameters can be passed via query string parameters.
        /// </summary>
        /// <param name="fromTime">Do not return events with an Event Timestamp that precedes the specified value. 
        /// If this parameter is omitted, the timestamp of the oldest event in the Event Log Storage is used instead.</param>
        /// <param name="toTime">Do not return events with an Event Timestamp that occurred after the specified value. 
        /// If this parameter is omitted, the current server time is used.</param>
        /// <param name="bIncludeAcknowledged">Specifies whether to include acknowledged events in the results or not. 
        /// If this parameter is omitted, only unacknowledged events are returned. 
        /// Setting this parameter to true or false overrides any filter specified via the filterAckUser filter options.</param>
        /// <param name="severity">Only return events with a severity equal to or higher than the given severity. 
        /// If omitted, events of any severity are returned. Possible values are 
        /// information, 
        /// warning, 
        /// error.</param>
        /// <param name="filterCode">Only return events where the Code matches the supplied wildcard pattern. Event Code sub-string search using * character as wildcard.</param>
        /// <param name="filterParams">Only return events where the Parameters list matches the supplied wildcard pattern. Event Parameters search using * character as wildcard.</param>
        /// <param name="filterAckText">Only return events where the acknowledgement text matches the supplied wildcard pattern.</param>
        /// <param name="filterAckUser">Only return events where the acknowledgement user matches the supplied wildcard pattern.</param>
        /// <param name="filterHost">Only return events where the hostname matches the supplied wildcard pattern.</param>
        /// <param name="filterUser">Only return events where the user matches the supplied wildcard pattern.</param>
        /// <param name="pageSize">Page size for paging. Default value is 100.</param>
        /// <param name="pageIndex">Page number for paging. Default value is 0.</param>
        /// <param name="orderBy">Query order definition. Default is id.</param>
        /// <param name="direction">Query order direction. Default is asc.</param>
        /// <returns>List of events.</returns>
        Task<EventLogWrapperDto> EventLog_GetAllAsync(
            DateTimeOffset? fromTime = default, DateTimeOffset? toTime = default, bool? bIncludeAcknowledged = default, EventSeverityDto? severity = default,
            string? filterCode = null, string? filterParams = null, string? filterAckText = null, string? filterAckUser = null, string? filterHost = null, string? filterUser = null,
            int? pageSize = default, int? pageIndex = default, string? orderBy = default, ListSortDirection? direction = default,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Inserts an event log record.
        /// </summary>
        /// <param name="dto">New event log entry.</param>
        Task EventLog_PostAsync(EventLogCreateDto dto, CancellationToken cancellationToken = default);

        /// <summary>
        /// Acknowledges an event.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="text">An acknowledgement text.</param>
        Task EventLog_AcknowledgeAsync(int eventId, string text, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets all acknowledgements for given event.
        /// </summary>
        /// <param name="eventId">An event identifier.</param>
        /// <returns>List of acknowledgements, ordered by time</returns>
        Task<ICollection<EventLogAckDto>?> EventLog_GetAcknowledgementsAsync(int eventId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a list of subscriptions.
        /// </summary>
        /// <returns>List of subscriptions.</returns>
        Task<ICollection<SubscriptionDto>?> Subscriptions_GetAllAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a subscription.
        /// </summary>
        /// <param name="subscriptionDto">The subscription data.</param>
        /// <returns>The new subscription object.</returns>
        Task<SubscriptionDto?> Subscriptions_AddAsync(SubscriptionUpdateDto subscriptionDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a single subscription detail.
        /// </summary>
        /// <param name="id">Subscription identifier.</param>
        /// <returns>Full subscription object.</returns>
        Task<SubscriptionDto?> Subscriptions_GetAsync(int id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates a single subscription detail.
        /// </summary>
        /// <param name="id">Subscription identifier.</param>
        /// <param name="subscriptionDto">New subscription data.</param>
        /// <returns>Full subscription object.</returns>
        Task<SubscriptionDto?> Subscriptions_UpdateAsync(int id, SubscriptionUpdateDto subscriptionDto, CancellationToken cancellationToken = default);

        /// <summary>
        /// Deletes a single subscription.
        /// </summary>
        /// <param name="id">Subscription identifier.</param>
        /// <returns>Deleted object.</returns>
        Task<SubscriptionDto?> Subscriptions_DeleteAsync(int id, CancellationToken cancellationToken = default);


        /// <summary>
        /// Get information about the license usage for all concurrent license levels. List of concurrent usages where key is a license level name and value is a concurrent license usage information.
        /// </summary>
        /// <returns>List of concurrent usages where key is a license level name and value is a concurrent license usage information.</returns>
        Task<ICollection<LicenseLevelUsageDto>?> License_GetConcurrentAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Get information about the license usage for all named license levels. List of named usages where key is a license level name and value is a named license usage information.
        /// </summary>
        /// <returns>List of named usages where key is a license level name and value is a named license usage information.</returns>
        Task<ICollection<LicenseLevelUsageDto>?> License_GetNamedAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Get information about the license validity periods for all named license levels. If result is false, some licenses are expired.
        /// </summary>
        /// <returns>True, if validity periods for all named licenses are valid.</returns>
        Task<bool> License_GetNamedValidAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Get the database version, if the build date matches. Only server-side can do this as clients do not know the build date.
        /// </summary>
        /// <returns>If the database version is recognized (build date matches), the database version is returned.</returns>
        Task<string?> DatabaseInfo_GetAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the license information and capabilities.
        /// </summary>
        /// <returns>Dictionary of license information entries.</returns>
        Task<IDictionary<string, string>?> LicenseInfo_GetAsync(CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets a list of active user sessions
        /// </summary>
        /// <param name="userId">Filter on user ID, returns sessions from specified user only.</param>
        /// <returns>List of active user sessions.</returns>
        Task<ICollection<SessionDto>?> Sessions_GetActiveSessionsAsync(int? userId = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Kills single session or set of user sessions.
        /// </summary>
        /// <param name="sessionId">Specify session ID to kill particular session; Do not specify userId if this is used.</param>
        /// <param name="userId">Specify user ID to kill all the user sessions; do not specify sessionId if this is used.</param>
        /// <returns>Operation status, HTTP 200 is returned on succes or when there were no sessions</returns>
        Task<FileResponse?> Sessions_KillSessionsAsync(string? sessionId = null, int? userId = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves full list of established sessions. All parameters can be passed via query string parameters.
        /// </summary>
        /// <param name="from">Do not return sessions with a session start timestamp earlier than specified value. If this parameter is omitted, the timestamp of the oldest session in the session log storage is used instead.</param>
        /// <param name="to">Do not return sessions with a session start timestamp later than specified value. If this parameter is omitted, the current server time is used.</param>
        /// <param name="userId">Query filter to return established sessions created by given user(s) only. If the parameter is not defined, all users are matched. For multiple user ids, like &amp;userId=1,2.</param>
        /// <param name="host">Query filter to return established sessions created by given host only. If the parameter is not defined, all hosts are matched. Accepts wildcard patterns as the username pattern.</param>
        /// <param name="address">Query filter to return established sessions created from given network address(es) (either in the form of partial wildcard; e.g. 172.16.0.*, or as a complete IP address). For multiple user ids, like &amp;address=172.16.0.*,192.168.0.*,127.0.0.1.</param>
        /// <param name="info">Query filter to return established sessions created by applications with session information <see cref="SessionDto.info"/> matching provided wildcard. Partial match is allowed. If not specified, all applications are matched.</param>
        /// <param name="pageSize">Page size for paging. Default value is 100.</param>
        /// <param name="pageNum">Page number for paging. Default value is 0.</param>
        /// <param name="orderBy">Query order definition. Value is specific for each API. Possible values returned by respective *OrderParamsList methods.</param>
        /// <param name="ascending">Query order direction. Default is false.</param>
        Task<PagedEstablishedSessionsDto> Sessions_GetEstablishedAsync(
            DateTimeOffset? from = default, DateTimeOffset? to = default, IEnumerable<int>? userId = default, string? host = default, string? address = default, string? info = default,
            int? pageSize = default, int? pageNum = default, string? orderBy = default, bool? ascending = default,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves full list of rejected session attempts. All parameters can be passed via query string parameters.
        /// </summary>
        /// <param name="from">Do not return sessions with a session start timestamp earlier than specified value. If this parameter is omitted, the timestamp of the oldest session in the session log storage is used instead.</param>
        /// <param name="to">Do not return sessions with a session start timestamp later than specified value. If this parameter is omitted, the current server time is used.</param>
        /// <param name="userId">Query filter to return rejected sessions created by given user(s) only. If the parameter is not defined, all users are matched.</param>
        /// <param name="host">Query filter to return rejected sessions created by given host only. If the parameter is not defined, all hosts are matched. Accepts wildcard patterns as the username pattern.</param>
        /// <param name="address">Query filter to return rejected sessions created from given network address(es) (either in the form of partial wildcard; e.g. 172.16.0.*, or as a complete IP address). For multiple user ids, like &amp;address=172.16.0.*,192.168.0.*,127.0.0.1. If the parameter is not defined, all addresses are matched.</param>
        /// <param name="reason">Query filter to return rejected sessions by reason of rejected session creation.</param>
        /// <param name="info">Query filter to return rejected sessions created by applications with session information <see cref="SessionDto.info"/> matching provided wildcard. Partial match is allowed. If not specified, all applications are matched.</param>
        /// <param name="pageSize">Page size for paging. Default value is 100.</param>
        /// <param name="pageNum">Page number for paging. Default value is 0.</param>
        /// <param name="orderBy">Query order definition. Value is specific for each API. Possible values returned by respective *OrderParamsList methods.</param>
        /// <param name="ascending">Query order direction. Default is false.</param>
        Task<PagedRejectedSessionsDto> Sessions_GetRejectedAsync(
            DateTimeOffset? from = default, DateTimeOffset? to = default, IEnumerable<int>? userId = default, string? host = default, string? address = default, 
            SessionRejectionReasonDto? reason = default, string? info = default,
            int? pageSize = default, int? pageNum = default, string? orderBy = default, bool? ascending = default,
            CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets a collection of supported modules
        /// </summary>
        /// <returns>Collection of <see cref="ModuleDto"/> objects.</returns>
        Task<ICollection<ModuleDto>?> ModuleInfo_GetModulesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets collection of a module's functions.
        /// </summary>
        /// <param name="code">Module code.</param>
        /// <returns>Collection of <see cref="FunctionDto"/> objects.</returns>
        Task<ICollection<FunctionDto>?> ModuleInfo_GetFunctionsAsync(string code, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets collection of a module's custom attribute definitions for users.
        /// </summary>
        /// <param name="code">Module code.</param>
        /// <returns>Collection of <see cref="UsmAttributeDto2"/> objects.</returns>
        Task<ICollection<UsmAttributeDto2>?> ModuleInfo_GetUserAttributesAsync(string code, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets collection of a module's custom attribute definitions for roles.
        /// </summary>
        /// <param name="code">Module code.</param>
        /// <returns>Collection of <see cref="UsmAttributeDto2"/> objects.</returns>
        Task<ICollection<UsmAttributeDto2>?> ModuleInfo_GetRoleAttributesAsync(string code, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets collection of a module's custom attribute definitions for groups.
        /// </summary>
        /// <param name="code">Module code.</param>
        /// <returns>Collection of <see cref="UsmAttributeDto2"/> objects.</returns>
        Task<ICollection<UsmAttributeDto2>?> ModuleInfo_GetGroupAttributesAsync(string code, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets dictionaries defined for a module.
        /// Optionally, gets also content of the given dictionary.
        /// </summary>
        /// <param name="code">Module code.</param>
        /// <param name="dictionaryKey">If set, also a selected dictionary's content is included in the results.</param>
        /// <returns>Collection of result objects.</returns>
        Task<ICollection<KeyValuePairOfStringAndString>?> ModuleInfo_GetAttributeDictionariesAsync(string code, string? dictionaryKey = null, CancellationToken cancellationToken = default);
    

        /// <summary>
        /// Gets list of resource names for given module.
        /// </summary>
        /// <param name="moduleCode">Module code. If empty, codes of calling module (parsed from API URL) is used.</param>
        Task<ICollection<string>?> Translations_GetResourceNamesAsync(string? moduleCode = null, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets list of languages (cultures) available for a resource in given module.
        /// </summary>
        /// <param name="resourceName">The name of resource file.</param>
        /// <param name="moduleCode">Module code. If empty, codes of calling module (parsed from API URL) is used.</param>
        Task<ICollection<string>?> Translations_GetLanguagesAsync(string resourceName, string? moduleCode = null, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets a pair key-value dictionary of translation entries.
        /// </summary>
        /// <param name="resourceName">The name of resource file.</param>
        /// <param name="language">Culture code.</param>
        /// <param name="moduleCode">Module code. If empty, codes of calling module (parsed from API URL) is used.</param>
        Task<IDictionary<string, string>?> Translations_GetDictionaryAsync(string resourceName, string language, string? moduleCode = null, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets a subset (or all) user settings.
        /// </summary>
        /// <param name="application">Application name.</param>
        /// <param name="key">Key to filter on. Leave null or empty to match all.</param>
        /// <param name="userId">User ID. If omitted, the acting user is used.</param>
        Task<IDictionary<string, string>?> UserSettings_GetAsync(string application, string? key = null, int? userId = null, CancellationToken cancellationToken = default);


        /// <summary>
        /// Sets a collection of settings for given user.
        /// </summary>
        /// <param name="application">Application name.</param>
        /// <param name="settings">A collection of setting to set.</param>
        /// <param name="userId">User ID. If omitted, the acting user is used.</param>
        Task UserSettings_PutAsync(string application, IDictionary<string, string> settings, int? userId = null, CancellationToken cancellationToken = default);


        /// <summary>
        /// Deletes all settings for given application for given user / or subset of those settings.
        /// </summary>
        /// <param name="application">Application name.</param>
        /// <param name="key">Optional: Key to filter on. Leave null or empty to match all.</param>
        /// <param name="userId">User ID. If omitted, the acting user is used.</param>
        Task UserSettings_DeleteAsync(string application, string? key = null, int? userId = null, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets user UI settings for given user. System defaults are returned if there is no record for given user stored yet.
        /// </summary>
        Task<UserUiSettingsDto?> UserUiSettings_GetAsync(int? userId = default, CancellationToken cancellationToken = default);


        /// <summary>
        /// Sets (inserts or updates) UI settings for given user. System defaults are returned if there is no record for given user stored yet.
        /// </summary>
        Task<UserUiSettingsDto?> UserUiSettings_SetAsync(UserUiSettingsDto dto, CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets collection of available UI languages.
        /// </summary>
        /// <returns>Collection of available UI languages objects.</returns>
        Task<ICollection<CultureInfoDto>?> UserUiSettings_GetUiLanguagesAsync(CancellationToken cancellationToken = default);


        /// <summary>
        /// Gets collection of available regional formats.
        /// </summary>
        /// <returns>Collection of available regional formats.</returns>
        Task<ICollection<CultureInfoDto>?> UserUiSettings_GetRegionalFormatsAsync(CancellationToken cancellationToken = default);
    }
}

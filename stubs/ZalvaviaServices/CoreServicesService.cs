// Stand-in for the remote Foundation core services (user management, settings, licence info (always
// refused), translations) and their system client routes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Zalvavia.Api.Security;
using Zalvavia.CoreServices.API.SystemClient.v1;
using Zalvavia.CoreServices.API.v5;

namespace ZalvaviaServices
{
    /// <summary>
    /// Users, groups, modules, translations, user settings and closed sessions, seeded from
    /// CoreServices.json in the data folder (an object with the members of <see cref="Data"/>).
    /// Also the closed-session list the host's token validator checks.
    /// </summary>
    public class CoreServicesService : ServiceModule, IClosedSessionsProvider
    {
        public class Data
        {
            public List<UserInfoDto> Users { get; set; } = new List<UserInfoDto>();

            public List<GroupDto> Groups { get; set; } = new List<GroupDto>();

            public List<ModuleDto> Modules { get; set; } = new List<ModuleDto>();

            /// <summary>
            /// Module code → resource name → language → key → text.
            /// </summary>
            public Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, string>>>> Translations { get; set; } =
                new Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<string, string>>>>();

            /// <summary>
            /// Handed out for users without their own UI settings.
            /// </summary>
            public UserUiSettingsDto DefaultUiSettings { get; set; } = new UserUiSettingsDto { RegionalFormat = "en-US", ThemeName = "default", UiLanguage = "en" };

            public Dictionary<int, UserUiSettingsDto> UiSettings { get; set; } = new Dictionary<int, UserUiSettingsDto>();

            /// <summary>
            /// "userId/application" → key → value.
            /// </summary>
            public Dictionary<string, Dictionary<string, string>> UserSettings { get; set; } = new Dictionary<string, Dictionary<string, string>>();

            public List<string> ClosedSessions { get; set; } = new List<string>();
        }

        private readonly object _lock = new object();

        public CoreServicesService(string dataFolder = null) : base("CoreServices", CoreServicesClient.JsonSettings)
        {
            Store = LoadData<Data>(dataFolder);

            // System client
            Route("GET", "api/system/v1/session/claims", GetClaims);
            Route("GET", "api/system/v1/session/closed", r => Locked(() => Store.ClosedSessions.ToArray()));

            // Users and groups
            Route("GET", "api/v5/users", GetUsers);
            Route("GET", "api/v5/users/{id}", r => User(int.Parse(r["id"], CultureInfo.InvariantCulture)));
            Route("GET", "api/v5/groups", GetGroups);
            Route("GET", "api/v5/groups/{id}", r => Locked(() => Store.Groups.FirstOrDefault(g => g.Id == int.Parse(r["id"], CultureInfo.InvariantCulture))) ?? throw ServiceException.NotFound("Group " + r["id"]));

            // Modules, licence, translations
            Route("GET", "api/v5/modules", r => Locked(() => Store.Modules.ToArray()));
            // A stand-in holds no licence: the licence info is always refused.
            Route("GET", "api/v5/licenseinfo", r => throw new ServiceException(403, "No licence is issued by this service."));
            Route("GET", "api/v5/translations", r => Resources(r.QueryString("moduleCode")).Select(x => x.Key).Distinct().ToArray());
            Route("GET", "api/v5/translations/{resourceName}", r => Resource(r).Keys.ToArray());
            Route("GET", "api/v5/translations/{resourceName}/{language}", r => Resource(r).TryGetValue(r["language"], out var texts) ? texts : throw ServiceException.NotFound("Language " + r["language"]));

            // Settings
            Route("GET", "api/v5/usersettings/{application}", GetUserSettings);
            Route("PUT", "api/v5/usersettings/{application}", PutUserSettings);
            Route("DELETE", "api/v5/usersettings/{application}", DeleteUserSettings);
            Route("GET", "api/v5/useruisettings", r => Locked(() => Store.UiSettings.TryGetValue(r.QueryInt("userId") ?? r.UserId, out var s) ? s : Store.DefaultUiSettings));
            Route("PUT", "api/v5/useruisettings", r => Locked(() => Store.UiSettings[r.UserId] = Body<UserUiSettingsDto>(r)));
        }

        public Data Store { get; }

        public Task<IEnumerable<string>> GetClosedSessionIdsAsync() => Task.FromResult<IEnumerable<string>>(Locked(() => Store.ClosedSessions.ToArray()));

        /// <summary>
        /// Closes a user session (a logout): its tokens are refused from now on.
        /// </summary>
        public void CloseSession(string sessionId) => Locked(() => { Store.ClosedSessions.Add(sessionId); return sessionId; });

        /// <summary>
        /// The user with the name (not deleted), or null.
        /// </summary>
        public UserInfoDto FindUser(string name) => Locked(() => Store.Users.FirstOrDefault(u => !u.Deleted && string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase)));

        private T Locked<T>(Func<T> read)
        {
            lock (_lock)
            {
                return read();
            }
        }

        private UserInfoDto User(int id) => Locked(() => Store.Users.FirstOrDefault(u => u.Id == id)) ?? throw ServiceException.NotFound("User " + id);

        /// <summary>
        /// The claims an impersonating token carries for the user.
        /// </summary>
        private object GetClaims(ServiceRequest request)
        {
            var user = User(request.QueryInt("userId") ?? request.UserId);
            var claims = new List<ClaimDto>
            {
                new ClaimDto { Type = ZalvaviaPrincipalExtensions.UserIdClaim, Value = user.Id.ToString(CultureInfo.InvariantCulture) },
                new ClaimDto { Type = ZalvaviaPrincipalExtensions.UserNameClaim, Value = user.Name }
            };
            claims.AddRange((user.Groups ?? new UsmSubjectIdDto[0]).Select(g => new ClaimDto { Type = ZalvaviaPrincipalExtensions.GroupIdClaim, Value = g.Id.ToString(CultureInfo.InvariantCulture) }));
            claims.AddRange((user.Roles ?? new UsmSubjectIdDto[0]).Select(g => new ClaimDto { Type = ZalvaviaPrincipalExtensions.RoleIdClaim, Value = g.Id.ToString(CultureInfo.InvariantCulture) }));
            return claims;
        }

        private object GetUsers(ServiceRequest r)
        {
            var wildcard = r.QueryString("mode") == "wildcard";
            var groupIds = r.QueryValues("groupIds").Select(int.Parse).ToArray();
            var roleIds = r.QueryValues("roleIds").Select(int.Parse).ToArray();
            var users = Locked(() => Store.Users.ToArray()).Where(u =>
                (r.QueryBool("deleted") == true || !u.Deleted)
                && (r.QueryBool("locked") != true || u.Locked)
                && Matches(u.Name, r.QueryString("name"), wildcard)
                && Matches(u.Description, r.QueryString("description"), wildcard)
                && Matches(u.Email, r.QueryString("email"), wildcard)
                && Matches(u.Department, r.QueryString("department"), wildcard)
                && (groupIds.Length == 0 || (u.Groups ?? new UsmSubjectIdDto[0]).Any(g => groupIds.Contains(g.Id)))
                && (roleIds.Length == 0 || (u.Roles ?? new UsmSubjectIdDto[0]).Any(g => roleIds.Contains(g.Id))));
            return users.Take(r.QueryInt("maxResults") ?? int.MaxValue).ToArray();
        }

        private object GetGroups(ServiceRequest r)
        {
            var wildcard = r.QueryString("mode") == "wildcard";
            return Locked(() => Store.Groups.ToArray()).Where(g =>
                    (r.QueryBool("deleted") == true || !g.Deleted)
                    && Matches(g.Name, r.QueryString("name"), wildcard)
                    && Matches(g.Description, r.QueryString("description"), wildcard))
                .Take(r.QueryInt("maxResults") ?? int.MaxValue).ToArray();
        }

        private IEnumerable<KeyValuePair<string, Dictionary<string, Dictionary<string, string>>>> Resources(string moduleCode) =>
            Locked(() => Store.Translations.Where(m => moduleCode == null || string.Equals(m.Key, moduleCode, StringComparison.OrdinalIgnoreCase)).SelectMany(m => m.Value).ToArray());

        private Dictionary<string, Dictionary<string, string>> Resource(ServiceRequest r) =>
            Resources(r.QueryString("moduleCode")).Where(x => x.Key == r["resourceName"]).Select(x => x.Value).FirstOrDefault()
            ?? throw ServiceException.NotFound("Resource " + r["resourceName"]);

        private string SettingsKey(ServiceRequest r) => (r.QueryInt("userId") ?? r.UserId).ToString(CultureInfo.InvariantCulture) + "/" + r["application"];

        private object GetUserSettings(ServiceRequest r) => Locked(() =>
        {
            var key = r.QueryString("key");
            Store.UserSettings.TryGetValue(SettingsKey(r), out var settings);
            return (settings ?? new Dictionary<string, string>()).Where(s => string.IsNullOrEmpty(key) || s.Key == key).ToDictionary(s => s.Key, s => s.Value);
        });

        private object PutUserSettings(ServiceRequest r) => Locked<object>(() =>
        {
            if (!Store.UserSettings.TryGetValue(SettingsKey(r), out var settings))
            {
                Store.UserSettings[SettingsKey(r)] = settings = new Dictionary<string, string>();
            }

            foreach (var setting in Body<Dictionary<string, string>>(r))
            {
                settings[setting.Key] = setting.Value;
            }

            return null;
        });

        private object DeleteUserSettings(ServiceRequest r) => Locked<object>(() =>
        {
            var key = r.QueryString("key");
            if (string.IsNullOrEmpty(key))
            {
                Store.UserSettings.Remove(SettingsKey(r));
            }
            else if (Store.UserSettings.TryGetValue(SettingsKey(r), out var settings))
            {
                settings.Remove(key);
            }

            return null;
        });
    }
}

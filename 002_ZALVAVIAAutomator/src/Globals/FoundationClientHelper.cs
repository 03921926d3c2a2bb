/*
 * Hands out cached docuBridge connections for calls toward Foundation services, and resolves a
 * user's time zone through one of those connections. Every public entry point first runs
 * EnsureConnectorInitialized, which builds one shared Connector under a lock; connections made
 * from it are then cached in a concurrent dictionary keyed by user name. The connector version is
 * fixed by whichever call initializes it first, so a profileData passed to any later call is
 * ignored. GetUserTimeZoneInfo goes through Get<IUserSettingsStore>, so it can open a user
 * connection as a side effect.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using Common.Logging;
using ZALVAVIA.Automator;
using ZALVAVIA.Automator.docuBridge;
using TimeZoneConverter;

namespace ZALVAVIA.Automator.Globals
{
    public class FoundationClientHelper
    {
        /// <summary>
        /// Lazy, so the logger is only created when something is first logged.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<FoundationClientHelper>);

        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Cache of open connections keyed by user name; the service connection uses string.Empty,
        /// the same key Get&lt;T&gt; uses for its default userName.
        /// </summary>
        private static readonly ConcurrentDictionary<string, IDocuBridge> Connectors = new ConcurrentDictionary<string, IDocuBridge>();
        private static readonly object Lock = new object();

        /// <summary>
        /// Created once by EnsureConnectorInitialized and reused by every connection afterwards.
        /// </summary>
        private static Connector _connector;

        /// <summary>
        ///     Get connection object for specific user (creates new connection, if not yet existing)
        /// </summary>
        public static T Get<T>(IProfileData profileData = null, int? userId = null, string userName = "")
        {
            // Must come before GetOrAdd, because the factory below dereferences _connector.
            EnsureConnectorInitialized(profileData);
            // The key is only the user name, so a later call with the same name reuses the first
            // connection even if its userId differs; under concurrency GetOrAdd may run the
            // factory more than once but keeps only one result.
            return ((IFoundationConnector)Connectors
                .GetOrAdd(userName, s =>
                {
                    var connectionSettings = new ConnectionSettings
                    {
                        BaseAddressOverride = string.Empty,
                        Mode = ConnectMode.Service, // we always need a machine account to authenticate towards Foundation.WebServices
                        UserName = s, // Try to impersonate using the given user name, but not required
                        UserId = userId // this is used for most of the services to get the user specific stuff (like language)
                    };
                    return _connector.Connect(connectionSettings);
                }))
                .Get<T>();
        }

        /// <summary>
        ///     Get connection object for service-to-service communication (no impersonation, machine account authentication)
        /// </summary>
        public static IDocuBridge GetServiceConnection()
        {
            EnsureConnectorInitialized();
            // Shares the string.Empty key with Get<T> called without a user name, so whichever
            // runs first decides the settings of that cached connection.
            return Connectors
                .GetOrAdd(string.Empty,
                    s =>
                    {
                        var connectionSettings = new ConnectionSettings
                        {
                            Mode = ConnectMode.Service
                        };
                        return _connector.Connect(connectionSettings);
                    });
        }

        public static Connector GetConnector()
        {
            EnsureConnectorInitialized();
            return _connector;
        }

        /// <summary>
        ///     Retrieves the user's time zone or fallback time zone upon errors.
        /// </summary>
        public static TimeZoneInfo GetUserTimeZoneInfo(IProfileData profileData, int? userId, string userName)
        {
            // Without both a user id and a user name there is no user to ask, so the machine's
            // local zone is used.
            if (!userId.HasValue || string.IsNullOrEmpty(userName))
            {
                return TimeZoneInfo.Local;
            }

            // UTC stays the fallback when the setting is empty or names a zone TZConvert cannot
            // resolve.
            TimeZoneInfo fallback = TimeZoneInfo.Utc;
            string fallbackTz = Config.GetAppSetting<string>("user_timezone_fallback", string.Empty);
            try
            {
                if (!string.IsNullOrEmpty(fallbackTz))
                {
                    fallback = TZConvert.GetTimeZoneInfo(fallbackTz);
                }
            }
            catch (Exception ex)
            {
                Logger.DebugFormat("Unable to parse fallback time zone '{0}'. Using UTC as fallback time zone.", ex, fallbackTz);
            }

            // Id 0 skips the settings lookup and gets the configured fallback instead of a user
            // zone.
            if (userId == 0)
            {
                // Ignore system account
                return fallback;
            }

            try
            {
                // Any failure here, from opening the connection to an unknown zone id, lands in
                // the catch below and yields the fallback.
                IUserSettingsStore userSettingsStore = Get<IUserSettingsStore>(profileData, userId, userName);
                string primaryTimeZone = userSettingsStore.Get("UI_SHARED", "PRIMARY_TIMEZONE");
                if (string.IsNullOrEmpty(primaryTimeZone))
                {
                    return fallback;
                }

                // TZConvert accepts both IANA and Windows zone ids, e.g. "Europe/Berlin" or "W.
                // Europe Standard Time".
                return TZConvert.GetTimeZoneInfo(primaryTimeZone);
            }
            catch (Exception ex)
            {
                Logger.WarnFormat("Unable to get user time zone. Using fallback time zone '{0}'.", ex, fallback);
                return fallback;
            }
        }

        /// <summary>
        /// The null check runs inside the lock so that concurrent first callers create only one
        /// Connector.
        /// </summary>
        private static void EnsureConnectorInitialized(IProfileData profileData = null)
        {
            lock (Lock)
            {
                if (_connector == null)
                {
                    // Application setting first, default "22.2"; a non-empty profile parameter
                    // overrides both.
                    string docubridgeVersion = Config.GetAppSetting<string>("jobhandler_svc_docubridge_connector_version", "22.2");
                    
                    if (profileData != null)
                    {
                        string version = profileData.Get<string>("p_docubridge_connector_version", null);
                        
                        // Use the version defined by the action parameter if given
                        if (!string.IsNullOrEmpty(version))
                        {
                            docubridgeVersion = version;
                        }
                    }
                    
                    // Extensions are looked up in WorkflowExtensions/docuBridge next to the
                    // executing assembly; if the assembly directory is null the relative path is
                    // used.
                    _connector = new Connector(docubridgeVersion, Misc.IsAutomatorContext(), Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "WorkflowExtensions", "docuBridge"));
                }
            }
        }
    }
}

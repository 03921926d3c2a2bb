/*
 * Hands out service clients and handles user login. Callers ask Get for an interface type, and
 * GetInternal maps that type to a concrete client. That client is fed an HttpClient from
 * GetClient, authenticated either as a user id through the system client factory or as a user
 * token. GetToken logs in with name and password; when a base address override is given, it caches
 * that HttpClient under the returned token so later GetClient calls for the token reuse it. User
 * and group lookups go through a user information client built once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using Common.Logging;
using Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1;
using Zalvavia.Api.Security;
using Zalvavia.CoreServices;
using Zalvavia.CoreServices.API.AuthClient.v1;
using Zalvavia.CoreServices.API.SystemClient.v1;
using Zalvavia.CoreServices.API.v5;
using Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v3;
using Zalvavia.JobManagementServices.API.v2;
using Zalvavia.SubmissionRepository.API.Client.v3;
using Zalvavia.SubmissionValidationServices.API.Client.v4;
using Zalvavia.Api.SystemClient;
using Zalvavia.Api.Configuration;
using Zalvavia.UserInformation;
using Owin;
using IJobManagementServicesClient = ZALVAVIA.Automator.DocuBridge222.IJobManagementServicesClient;

namespace ZALVAVIA.Automator.DocuBridge222
{
    public class ZalvaviaServiceClient : IZalvaviaServiceClient
    {
        /// <summary>
        /// Created on first use, so no logger is built until something is logged.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger<ZalvaviaServiceClient>());

        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        /// <summary>
        /// Maps a login token to the HttpClient that logged it in. It is filled only by GetToken
        /// when a base address override is given, written under the write lock of _lock and read
        /// under its read lock.
        /// </summary>
        private readonly Dictionary<string, HttpClient> _suiteExternalClients = new Dictionary<string, HttpClient>();
        private readonly ISystemHttpClientFactory _systemClientFactory;
        private readonly IInternalAccessTokenProvider _accessTokenProvider;
        private readonly ZalvaviaAuthenticationOptions _zalvaviaAuthenticationOptions;

        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private readonly IUserInformation _userInformation;

        public ZalvaviaServiceClient(ISystemHttpClientFactory systemClientFactory, InternalAccessTokenOptions accessTokenOptions, ZalvaviaAuthenticationOptions zalvaviaAuthenticationOptions)
        {
            _systemClientFactory = systemClientFactory;
            // The claim provider always talks to CoreServices as user id 0, whatever user id
            // GetToken later asks a token for.
            _accessTokenProvider = new ImpersonatingAccessTokenProvider(accessTokenOptions, new UserClaimProvider(_systemClientFactory.CreateClient("CoreServices", 0)));
            _zalvaviaAuthenticationOptions = zalvaviaAuthenticationOptions;
            // Must stay after _systemClientFactory is set, since Get reaches the factory through
            // GetClient. The job management branch of GetInternal also reads this field.
            _userInformation = Get<IUserInformation>();
        }

        /// <summary>
        /// The default of 0 applies only to callers holding the concrete class; with no token, the
        /// id goes straight to the system client factory.
        /// </summary>
        public T Get<T>(int userId = 0)
        {
            return GetInternal<T>(userId: userId);
        }

        /// <summary>
        /// Leaves userId at -1; it only reaches the factory if userToken is null.
        /// </summary>
        public T Get<T>(string userToken)
        {
            return GetInternal<T>(userToken);
        }

        /// <summary>
        /// Each call builds a new client instance, so nothing is shared between two Get calls;
        /// every IStorageServices, for example, gets its own location cache. Some interfaces share
        /// a concrete class: IAccess and IFileTransfer both get InfoBrokerClientREST, and
        /// ISubmissionService and ISubmissionIOService both get SubmissionServiceClient.
        /// </summary>
        private T GetInternal<T>(string userToken = null, int userId = -1 /* Use system token */)
        {
            object client = null;

            // Return legacy clients from docuBridge namespace
            if (typeof(T) == typeof(IExplore))
            {
                client = new ExploreClient(GetClient(ExploreClient.ServiceName, userToken, userId));
            }
            else if (typeof(T) == typeof(IExploreAdmin))
            {
                client = new ExploreAdminClient(GetClient(ExploreAdminClient.ServiceName, userToken, userId));
            }
            else if (typeof(T) == typeof(IAccess))
            {
                client = new InfoBrokerClientREST(GetClient(InfoBrokerClientREST.ServiceName, userToken, userId));
            }
            else if (typeof(T) == typeof(ISubmissionService) || typeof(T) == typeof(ISubmissionIOService))
            {
                client = new SubmissionServiceClient(GetClient(SubmissionServiceClient.ServiceName, userToken, userId));
            }
            else if (typeof(T) == typeof(ISubmissionRepositoryClient))
            {
                client = new SubmissionRepositoryClient(GetClient("SubmissionRepositoryService", userToken, userId));
            }
            else if (typeof(T) == typeof(IFileTransfer))
            {
                client = new InfoBrokerClientREST(GetClient(InfoBrokerClientREST.ServiceName, userToken, userId));
            }
            else if (typeof(T) == typeof(ICoreServicesClient))
            {
                client = new CoreServicesClient(GetClient("CoreServices", userToken, userId));
            }
            else if (typeof(T) == typeof(IAuthenticationServicesClient))
            {
                client = new AuthenticationServicesClient(GetClient("CoreServices", userToken, userId));
            }
            else if (typeof(T) == typeof(IUserInformation))
            {
                client = new CachedUserInformationClient(GetClient("CoreServices", userToken, userId));
            }
            else if (typeof(T) == typeof(ISubmissionValidationServicesClient))
            {
                client = new SubmissionValidationServicesClient(GetClient("SubmissionValidationServices", userToken, userId));
            }
            else if (typeof(T) == typeof(IJobManagementServicesClient) || typeof(T) == typeof(ZALVAVIA.Automator.IJobManagementServicesClient))
            {
                // Both job management interfaces get a wrapper that combines the API client, the
                // shared user information client and a storage services instance. That instance is
                // obtained recursively with the same token or user id.
                client = new JobManagementServicesClient(new Zalvavia.JobManagementServices.API.v2.JobManagementServicesClient(GetClient("JobManagementServices", userToken, userId)), this._userInformation, GetInternal<IStorageServices>(userToken, userId));
            }
            else if (typeof(T) == typeof(Zalvavia.JobManagementServices.API.v2.IJobManagementServicesClient))
            {
                client = new Zalvavia.JobManagementServices.API.v2.JobManagementServicesClient(GetClient("JobManagementServices", userToken, userId));
            }
            else if (typeof(T) == typeof(Zalvavia.StorageServices.API.v2.IStorageServicesClient))
            {
                client = new Zalvavia.StorageServices.API.v2.StorageServicesClient(GetClient("StorageServices", userToken, userId));
            }
            else if (typeof(T) == typeof(IStorageServices))
            {
                // Recurses once to get the raw storage API client for the same identity, then
                // wraps it with the path-mapping cache.
                client = new StorageServices(GetInternal<Zalvavia.StorageServices.API.v2.IStorageServicesClient>(userToken, userId));
            }
            else if (typeof(T) == typeof(IUserSettingsStore))
            {
                client = new UserSettingsClient(GetClient(UserSettingsClient.ServiceName, userToken, userId));
            }

            // Any type not matched above ends here, so supporting a new client means adding a
            // branch.
            if (client == null)
                throw new ArgumentException("Unable to provide client for type '" + typeof(T).FullName + "'.");

            return (T) client;
        }


        /// <summary>
        /// With no token, the factory builds a client for the user id without touching the lock.
        /// With a token, a client cached by GetToken wins over the service name: it is returned for
        /// every service and points at the override base address it was created with.
        /// </summary>
        private HttpClient GetClient(string serviceName, string userToken, int userId)
        {
            if (userToken == null)
                return _systemClientFactory.CreateClient(serviceName, userId);;

            _lock.EnterReadLock();
            try
            {
                HttpClient client;
                return _suiteExternalClients.TryGetValue(userToken, out client) ? client : _systemClientFactory.CreateClient(serviceName, userToken);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        public User GetUser(string userName)
        {
            return _userInformation.Users[userName];
        }

        public User GetUser(int userId)
        {
            return _userInformation.Users[userId];
        }

        public Group GetGroup(string groupName)
        {
            return _userInformation.Groups[groupName];
        }

        /// <summary>
        /// Delegates to the impersonating provider built in the constructor.
        /// </summary>
        public string GetToken(int userId)
        {
            return _accessTokenProvider.GetToken(userId);
        }

        /// <summary>
        /// Logs in with name and password and returns the value of the "zalvavia_user" cookie set by
        /// the login call.
        /// </summary>
        public string GetToken(string userName, string password, string baseAddressOverride)
        {
            // The write lock is held for the whole login, so GetClient calls with any token wait
            // until the cookie is read and the cache updated.
            _lock.EnterWriteLock();
            try
            {
                // An empty override counts as none; the client then targets HTTPS on the
                // configured external host name.
                var hasBaseAddressOverride = !String.IsNullOrEmpty(baseAddressOverride);
                // A fresh cookie container per call keeps one login's cookie out of another's.
                var cookies = new CookieContainer();
                var handler = new HttpClientHandler { CookieContainer = cookies };

                var httpClient = new HttpClient(handler)
                {
                    BaseAddress = hasBaseAddressOverride
                        ? new Uri(baseAddressOverride)
                        : new UriBuilder(Uri.UriSchemeHttps,
                            SystemConfiguration.Current.GetExternalHostNameOptions().HostName).Uri
                };

                var serviceClient = new AuthenticationServicesClient(httpClient);

                try
                {
                    serviceClient.BasicAuth_LoginAsync(new PasswordLoginDto { UserName = userName, Password = password }, null, null).GetAwaiter().GetResult();
                }
                catch (Zalvavia.CoreServices.API.AuthClient.v1.ApiException<PreconditionFaultDto> e)
                {
                    // Only precondition faults are rewrapped with the service's message. Any other
                    // failure propagates unchanged, and the outer finally still releases the write
                    // lock.
                    throw new Exception("Unable to login user '" + userName + "' because: " + e.Result.Message, e);
                }

                // The value of the first zalvavia_user cookie for the base address is the result.
                foreach (Cookie cookie in cookies.GetCookies(httpClient.BaseAddress))
                {
                    if (cookie.Name != "zalvavia_user")
                        continue;

                    var token = cookie.Value;

                    // Only clients with an override are cached, so a later GetClient for this
                    // token reaches the same host. Without an override, GetClient falls back to
                    // the factory.
                    if (hasBaseAddressOverride)
                        _suiteExternalClients[token] = httpClient;

                    return token;
                }

                // Reached when login succeeds but sets no "zalvavia_user" cookie for the base
                // address.
                throw new Exception("Unable to extract auth cookie from response.");
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public IAppBuilder ConfigureAuthentication(IAppBuilder builder)
        {
            return builder.UseZalvaviaAuthentication(_zalvaviaAuthenticationOptions);
        }

        public void Logout(string userToken)
        {
            // If GetToken cached a client for this token, the logout goes to that client's host.
            var client = Get<IAuthenticationServicesClient>(userToken);

            try
            {
                client.Session_LogoutAsync().GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                // A failing logout call is logged at debug level and swallowed rather than
                // rethrown.
                Logger.Debug("Unable to logout session for the provided token.", e);
            }
        }
    }
}

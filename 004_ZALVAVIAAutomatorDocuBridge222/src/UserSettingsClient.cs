/*
 * Stores and reads per-application key/value settings through the CoreServices user settings API,
 * optionally for a given user id. Each method checks its arguments with throw expressions before
 * any request is sent. It then blocks on the async call with Wait or Result, so service errors
 * surface wrapped in an AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Zalvavia.CoreServices.API.v5;

namespace ZALVAVIA.Automator.DocuBridge222
{
    public class UserSettingsClient : IUserSettingsStore
    {
        /// <summary>
        /// GetInternal in ZalvaviaServiceClient uses this name to pick the HttpClient for this
        /// store.
        /// </summary>
        public const string ServiceName = "CoreServices";
        private readonly ICoreServicesClient _client;

        public UserSettingsClient(HttpClient httpClient)
        {
            _client = new CoreServicesClient(httpClient);
        }

        public void Set(string application, Dictionary<string, string> settings, int? userId = null)
        {
            _client.UserSettings_PutAsync(application ?? throw new ArgumentNullException(nameof(application)),
                    settings ?? throw new ArgumentNullException(nameof(settings)), userId, CancellationToken.None).Wait();
        }

        /// <summary>
        /// Only key is checked; a null value is sent as is inside a one-entry dictionary.
        /// </summary>
        public void Set(string application, string key, string value, int? userId = null)
        {
            _client.UserSettings_PutAsync(application ?? throw new ArgumentNullException(nameof(application)),
                    new Dictionary<string, string> {{key ?? throw new ArgumentNullException(nameof(key)), value}}, userId, CancellationToken.None).Wait();
        }

        public Dictionary<string, string> Get(string application, int? userId = null)
        {
            // Copies the result into a dictionary whose keys ignore case, so callers need not
            // match the stored casing.
            return new Dictionary<string, string>(_client.UserSettings_GetAsync(application ?? throw new ArgumentNullException(nameof(application)), null, userId).Result, StringComparer.OrdinalIgnoreCase);
        }

        public string Get(string application, string key, int? userId = null)
        {
            // Asks the service for just this key, then looks it up in the returned dictionary; an
            // absent key gives null.
            return _client.UserSettings_GetAsync(application ?? throw new ArgumentNullException(nameof(application)), key ?? throw new ArgumentNullException(nameof(key)), userId).Result.TryGetValue(key, out var value) ? value : null;
        }

        public void Delete(string application, int? userId = null)
        {
            // Passes null in the key position, unlike the overload below.
            _client.UserSettings_DeleteAsync(application ?? throw new ArgumentNullException(nameof(application)), null, userId).Wait();
        }

        public void Delete(string application, string key, int? userId = null)
        {
            _client.UserSettings_DeleteAsync(application ?? throw new ArgumentNullException(nameof(application)), key ?? throw new ArgumentNullException(nameof(key)), userId).Wait();
        }
    }
}

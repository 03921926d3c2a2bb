/*
 * Both public methods build a route relative to the injected HttpClient's base address and hand it
 * to GetAsync. GetAsync sends the GET, reads the body, and turns a non-success status into an
 * exception. Otherwise it deserializes the body with the shared camel-case settings.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Zalvavia.StorageServices.API.v2
{
    /// <summary>
    /// The storage locations (shared folders) the services know, each with an id and its local path.
    /// </summary>
    public interface IStorageServicesClient
    {
        /// <summary>
        /// A null flag is left out of the query, so the server's own default applies.
        /// </summary>
        Task<ICollection<LocationDto>> Locations_GetAllAsync(bool? includeDisabled = default, bool? includeInternal = default, CancellationToken cancellationToken = default);

        Task<LocationDto> Locations_GetAsync(string id, CancellationToken cancellationToken = default);
    }

    public class LocationDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }
    }

    /// <summary>
    /// REST client of the storage services: GET api/v2/locations[?includeDisabled&amp;includeInternal] and
    /// GET api/v2/locations/{id}, relative to the client's base address; JSON with camel-case names. A
    /// failed answer throws HttpRequestException.
    /// </summary>
    public class StorageServicesClient : IStorageServicesClient
    {
        public static JsonSerializerSettings JsonSettings { get; } = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }
        };

        /// <summary>
        /// Supplied by the caller and never disposed here, so the caller owns its lifetime.
        /// </summary>
        private readonly HttpClient _httpClient;

        public StorageServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<ICollection<LocationDto>> Locations_GetAllAsync(bool? includeDisabled = default, bool? includeInternal = default, CancellationToken cancellationToken = default)
        {
            var query = new List<string>();
            if (includeDisabled != null) query.Add("includeDisabled=" + (includeDisabled.Value ? "true" : "false"));
            if (includeInternal != null) query.Add("includeInternal=" + (includeInternal.Value ? "true" : "false"));
            // The flags are written as lowercase literals, because bool.ToString would give
            // "True". Example: includeDisabled true and includeInternal null give
            // "api/v2/locations?includeDisabled=true"; with both null there is no "?" at all.
            return GetAsync<ICollection<LocationDto>>("api/v2/locations" + (query.Count == 0 ? "" : "?" + string.Join("&", query)), cancellationToken);
        }

        /// <summary>
        /// Escaping keeps an id containing "/" or "?" inside the single last path segment.
        /// </summary>
        public Task<LocationDto> Locations_GetAsync(string id, CancellationToken cancellationToken = default) =>
            GetAsync<LocationDto>("api/v2/locations/" + Uri.EscapeDataString(id), cancellationToken);

        private async Task<T> GetAsync<T>(string route, CancellationToken cancellationToken)
        {
            using (var response = await _httpClient.GetAsync(route, cancellationToken).ConfigureAwait(false))
            {
                // The body is read before the status check so the exception message can carry the
                // server's error text.
                var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"GET {route} answered {(int)response.StatusCode} {response.ReasonPhrase}: {text}");
                }

                // An empty or missing body gives default, which is null for both result types used
                // here.
                return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, JsonSettings);
            }
        }
    }
}

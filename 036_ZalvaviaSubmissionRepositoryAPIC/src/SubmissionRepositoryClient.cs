using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    public interface ISubmissionRepositoryClient
    {
        /// <summary>
        /// Applications, optionally only the one in the given application folder (namespace).
        /// </summary>
        Task<ApplicationResultDto> Application_GetAsync(string applicationNs = null, CancellationToken cancellationToken = default);

        Task<SequenceResultDto> Application_GetSequencesAsync(string id, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// REST client of the submission repository. No API description is in the tree: the routes are chosen
    /// here, relative to the SubmissionRepositoryService base address, and the stand-in server in
    /// stubs/ZalvaviaServices answers the same:
    /// GET api/v3/applications?applicationNs=      Application_GetAsync
    /// GET api/v3/applications/{id}/sequences      Application_GetSequencesAsync
    /// A 204 answer gives null, another failure throws HttpRequestException.
    /// </summary>
    public class SubmissionRepositoryClient : ISubmissionRepositoryClient
    {
        private readonly HttpClient _httpClient;

        public SubmissionRepositoryClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public static JsonSerializerSettings JsonSettings { get; } = new JsonSerializerSettings { Converters = { new StringEnumConverter() } };

        public Task<ApplicationResultDto> Application_GetAsync(string applicationNs = null, CancellationToken cancellationToken = default) =>
            GetAsync<ApplicationResultDto>("api/v3/applications" + (applicationNs == null ? string.Empty : "?applicationNs=" + Uri.EscapeDataString(applicationNs)), cancellationToken);

        public Task<SequenceResultDto> Application_GetSequencesAsync(string id, CancellationToken cancellationToken = default) =>
            GetAsync<SequenceResultDto>($"api/v3/applications/{Uri.EscapeDataString(id)}/sequences", cancellationToken);

        private async Task<T> GetAsync<T>(string route, CancellationToken cancellationToken)
        {
            using (var response = await _httpClient.GetAsync(route, cancellationToken).ConfigureAwait(false))
            {
                var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"GET {route} answered {(int)response.StatusCode} {response.ReasonPhrase}: {text}");
                }

                return response.StatusCode == HttpStatusCode.NoContent || string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, JsonSettings);
            }
        }
    }
}

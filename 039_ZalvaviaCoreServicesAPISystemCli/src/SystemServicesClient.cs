/*
 * Sends calls to the system services as JSON over one injected HttpClient and parses the answers.
 * Each public method names a route and its query values and hands them to SendAsync. SendAsync
 * builds the query with QueryString, writes any body with JsonSettings and sends the request. It
 * then throws on a failure status or deserializes the answer text. No state is kept between calls
 * apart from the shared HttpClient.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zalvavia.CoreServices.API.SystemClient.v1
{
    /// <summary>
    /// REST client of the system part of the core services. Routes, relative to the CoreServices base
    /// address (the stand-in server in stubs/ZalvaviaServices answers the same):
    /// GET  api/system/v1/session/claims?userId=      Session_GetClaimsAsync
    /// GET  api/system/v1/session/closed              Session_GetClosedSessionIdsAsync
    /// GET  api/system/v1/session/credentials?sessionId=  Session_GetCredentialsAsync
    /// POST api/system/v1/basicauth/validate          BasicAuth_ValidatePasswordAsync
    /// POST api/system/v1/windowsauth/login           WindowsAuth_LoginAsync
    /// </summary>
    public class SystemServicesClient : ISystemServicesClient
    {
        /// <summary>
        /// Routes are relative, so this client needs a BaseAddress on it. The client is held but
        /// never disposed here.
        /// </summary>
        private readonly HttpClient _httpClient;

        public SystemServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// This only converts enums to their names. With no naming strategy, members go under their
        /// declared names unless JsonProperty sets them, as it does in ClaimDto.
        /// </summary>
        public static JsonSerializerSettings JsonSettings { get; } = new JsonSerializerSettings { Converters = { new StringEnumConverter() } };

        /// <summary>
        /// QueryString drops a null userId, so the request then goes with no query at all. A userId
        /// of 42 gives claims?userId=42.
        /// </summary>
        public Task<ICollection<ClaimDto>> Session_GetClaimsAsync(int? userId = null, CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<ClaimDto>>(HttpMethod.Get, "api/system/v1/session/claims", null, cancellationToken, ("userId", userId));

        public Task<ICollection<string>> Session_GetClosedSessionIdsAsync(CancellationToken cancellationToken = default) =>
            SendAsync<ICollection<string>>(HttpMethod.Get, "api/system/v1/session/closed", null, cancellationToken);

        public Task<CredentialsDto> Session_GetCredentialsAsync(string sessionId = null, CancellationToken cancellationToken = default) =>
            SendAsync<CredentialsDto>(HttpMethod.Get, "api/system/v1/session/credentials", null, cancellationToken, ("sessionId", sessionId));

        /// <summary>
        /// T is bool, so a 204 or an empty body yields false rather than an error.
        /// </summary>
        public Task<bool> BasicAuth_ValidatePasswordAsync(CheckPasswordDto dto, CancellationToken cancellationToken = default) =>
            SendAsync<bool>(HttpMethod.Post, "api/system/v1/basicauth/validate", dto, cancellationToken);

        public Task<string> WindowsAuth_LoginAsync(WindowsLoginRequestDto dto, CancellationToken cancellationToken = default) =>
            SendAsync<string>(HttpMethod.Post, "api/system/v1/windowsauth/login", dto, cancellationToken);

        /// <summary>
        /// Without a completion option, the whole body is buffered before the call returns. The
        /// text is read before the status check so that a failure message can include it.
        /// </summary>
        private async Task<T> SendAsync<T>(HttpMethod method, string route, object body, CancellationToken cancellationToken, params (string Name, object Value)[] query)
        {
            using (var request = new HttpRequestMessage(method, route + QueryString(query)))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");
                }

                using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException($"{method} {request.RequestUri} answered {(int)response.StatusCode} {response.ReasonPhrase}: {text}");
                    }

                    // A 204 or an empty body gives default. Otherwise the text must be JSON of T,
                    // so the string result of WindowsAuth_LoginAsync has to arrive as a quoted
                    // JSON string.
                    return response.StatusCode == HttpStatusCode.NoContent || string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text, JsonSettings);
                }
            }
        }

        private static string QueryString((string Name, object Value)[] query)
        {
            var parts = new List<string>();
            foreach (var (name, value) in query)
            {
                // A string is itself IEnumerable of char, so it is excluded to keep it whole. Any
                // other sequence gives one name=value pair per item, and a null value becomes a
                // one-item array that the filter below drops.
                var values = value is IEnumerable list && !(value is string) ? list.Cast<object>() : new[] { value };
                parts.AddRange(values.Where(v => v != null).Select(v => name + "=" + Uri.EscapeDataString(Convert.ToString(v, CultureInfo.InvariantCulture))));
            }

            // Values are written with invariant culture and percent-escaped. For example, the
            // values [1, 2] under the name id give ?id=1&id=2.
            return parts.Count == 0 ? string.Empty : "?" + string.Join("&", parts);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Zalvavia.SubmissionValidationServices.API.Client.v4
{
    /// <summary>
    /// The submission validation services: the settings a user entered for a workflow node of a
    /// validation session (the node's custom form).
    /// </summary>
    public interface ISubmissionValidationServicesClient
    {
        NodeSettingsDto Sessions_GetNodeSettings(string sessionId, string nodeId);
    }

    public class NodeSettingsDto
    {
        /// <summary>
        /// Form control name to its values.
        /// </summary>
        public IDictionary<string, ICollection<string>> ControlDictionary { get; set; }
    }

    /// <summary>
    /// REST client of the submission validation services: GET api/v4/sessions/{sessionId}/nodes/{nodeId}/settings,
    /// relative to the client's base address; JSON with camel-case names. A failed answer throws
    /// HttpRequestException.
    /// </summary>
    public class SubmissionValidationServicesClient : ISubmissionValidationServicesClient
    {
        public static JsonSerializerSettings JsonSettings { get; } = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }
        };

        private readonly HttpClient _httpClient;

        public SubmissionValidationServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public NodeSettingsDto Sessions_GetNodeSettings(string sessionId, string nodeId)
        {
            var route = $"api/v4/sessions/{Uri.EscapeDataString(sessionId)}/nodes/{Uri.EscapeDataString(nodeId)}/settings";
            using (var response = _httpClient.GetAsync(route).GetAwaiter().GetResult())
            {
                var text = response.Content == null ? null : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException($"GET {route} answered {(int)response.StatusCode} {response.ReasonPhrase}: {text}");
                }

                return string.IsNullOrEmpty(text) ? null : JsonConvert.DeserializeObject<NodeSettingsDto>(text, JsonSettings);
            }
        }
    }
}

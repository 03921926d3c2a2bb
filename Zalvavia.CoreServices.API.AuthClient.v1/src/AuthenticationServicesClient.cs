using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Zalvavia.CoreServices.API.AuthClient.v1
{
    /// <summary>
    /// Login and logout of user sessions at the Foundation web front (the external host).
    /// </summary>
    public interface IAuthenticationServicesClient
    {
        /// <summary>
        /// Checks name and password; on success the answer sets the session cookie zalvavia_user. A
        /// refused login throws <see cref="ApiException{PreconditionFaultDto}"/>.
        /// </summary>
        Task BasicAuth_LoginAsync(PasswordLoginDto login, string returnUrl = null, bool? persistent = default, CancellationToken cancellationToken = default);

        /// <summary>
        /// Closes the session of the calling token.
        /// </summary>
        Task Session_LogoutAsync(CancellationToken cancellationToken = default);
    }

    public class PasswordLoginDto
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// Why a login was refused.
    /// </summary>
    public class PreconditionFaultDto
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// REST client of the authentication services: POST api/auth/v1/basicauth/login (JSON body, answers
    /// 200/204 with the session cookie, 412 with a <see cref="PreconditionFaultDto"/> when the credentials
    /// are refused) and POST api/auth/v1/session/logout, relative to the client's base address.
    /// </summary>
    public class AuthenticationServicesClient : IAuthenticationServicesClient
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }
        };

        private readonly HttpClient _httpClient;

        public AuthenticationServicesClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task BasicAuth_LoginAsync(PasswordLoginDto login, string returnUrl = null, bool? persistent = default, CancellationToken cancellationToken = default)
        {
            var query = "";
            if (returnUrl != null) query += (query.Length == 0 ? "?" : "&") + "returnUrl=" + Uri.EscapeDataString(returnUrl);
            if (persistent != null) query += (query.Length == 0 ? "?" : "&") + "persistent=" + (persistent.Value ? "true" : "false");
            return SendAsync("api/auth/v1/basicauth/login" + query, login, cancellationToken);
        }

        public Task Session_LogoutAsync(CancellationToken cancellationToken = default) =>
            SendAsync("api/auth/v1/session/logout", null, cancellationToken);

        private async Task SendAsync(string route, object body, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, route))
            {
                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");
                }

                using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    var status = (int)response.StatusCode;
                    if (status == 200 || status == 204)
                    {
                        return;
                    }

                    var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (status == 412)
                    {
                        var fault = JsonConvert.DeserializeObject<PreconditionFaultDto>(text ?? "", JsonSettings);
                        throw new ApiException<PreconditionFaultDto>("The login was refused.", status, text, fault, null);
                    }

                    throw new ApiException("The HTTP status code of the response was not expected (" + status + ").", status, text, null);
                }
            }
        }
    }

    public class ApiException : Exception
    {
        public int StatusCode { get; private set; }

        public string Response { get; private set; }

        public ApiException(string message, int statusCode, string response, Exception innerException)
            : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + (response == null ? "(null)" : response.Substring(0, Math.Min(response.Length, 512))), innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    /// <summary>
    /// A non-success answer that carries a result object.
    /// </summary>
    public class ApiException<TResult> : ApiException
    {
        public TResult Result { get; private set; }

        public ApiException(string message, int statusCode, string response, TResult result, Exception innerException)
            : base(message, statusCode, response, innerException)
        {
            Result = result;
        }
    }
}

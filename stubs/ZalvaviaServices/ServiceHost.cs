// Stand-in for the remote Zalvavia services: the HTTP host. Each service is a ServiceModule under
// http://127.0.0.1:<port>/<ServiceName>/; more services (docuBridge Explorer, InfoBroker, Submission)
// are added as further modules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Zalvavia.Api.Security;

namespace ZalvaviaServices
{
    /// <summary>
    /// Listens on 127.0.0.1 and hands each request to the module named by the first path segment. Every
    /// request must carry a token the validator accepts, in the header "Authorization: Zalvavia &lt;jwt&gt;"
    /// or the cookie zalvavia_user; otherwise it is answered 401.
    /// </summary>
    public class ServiceHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IInternalAccessTokenValidator _validator;
        private readonly Dictionary<string, ServiceModule> _modules;

        /// <param name="port">0 picks a free port.</param>
        public ServiceHost(int port, IInternalAccessTokenValidator validator, params ServiceModule[] modules)
        {
            _validator = validator;
            _modules = modules.ToDictionary(m => m.Name, StringComparer.OrdinalIgnoreCase);
            Port = port == 0 ? FreePort() : port;
            _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        }

        public int Port { get; }

        public Uri BaseAddress => new Uri($"http://127.0.0.1:{Port}/");

        public IEnumerable<ServiceModule> Modules => _modules.Values;

        public void Start()
        {
            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }

            _listener.Close();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                var _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                if (!_modules.TryGetValue(segments[0], out var module))
                {
                    Write(response, 404, "No service '" + segments[0] + "'.");
                    return;
                }

                var token = ZalvaviaAuthHeader.TryParse(context.Request.Headers["Authorization"], out var header)
                    ? header.Parameter
                    : context.Request.Cookies["zalvavia_user"]?.Value;
                var identity = string.IsNullOrEmpty(token) ? null : _validator.Validate(token);
                if (identity == null || !identity.IsAuthenticated)
                {
                    response.AddHeader("WWW-Authenticate", ZalvaviaAuthHeader.Scheme);
                    Write(response, 401, "Unauthorized");
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                var request = new ServiceRequest(context.Request.HttpMethod, segments.Skip(1).ToArray(), context.Request.QueryString, body, new ClaimsPrincipal(identity));
                var result = module.Dispatch(request);
                if (result == null)
                {
                    response.StatusCode = 204;
                    response.Close();
                    return;
                }

                response.ContentType = "application/json";
                Write(response, 200, JsonConvert.SerializeObject(result, module.JsonSettings));
            }
            catch (ServiceException e)
            {
                Write(response, e.StatusCode, e.Message);
            }
            catch (Exception e)
            {
                Write(response, 500, e.ToString());
            }
        }

        private static void Write(HttpListenerResponse response, int statusCode, string text)
        {
            response.StatusCode = statusCode;
            var bytes = Encoding.UTF8.GetBytes(text);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }

    /// <summary>
    /// Answers with an HTTP status other than 200/204.
    /// </summary>
    public class ServiceException : Exception
    {
        public ServiceException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }

        public static ServiceException NotFound(string what) => new ServiceException(404, what + " not found.");
    }
}

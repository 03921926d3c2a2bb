// Stand-in for the remote Zalvavia services: the HTTP host. Each service is a ServiceModule under
// http://127.0.0.1:<port>/<ServiceName>/; the root http://127.0.0.1:<port>/ is the external host (the web
// front), which hands a path such as api/explore/Search to the module that serves it.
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
    /// Listens on 127.0.0.1 and hands each request to the module named by the first path segment, or, when
    /// no module has that name, to the module with a route for the whole path. Every request but those of
    /// anonymous routes (the login) must carry a token the validator accepts, in the header
    /// "Authorization: Zalvavia &lt;jwt&gt;" or the cookie zalvavia_user; otherwise it is answered 401.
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
                var method = context.Request.HttpMethod;
                var path = segments.Skip(1).ToArray();
                if (!_modules.TryGetValue(segments[0], out var module))
                {
                    path = segments;
                    module = _modules.Values.FirstOrDefault(m => m.Handles(method, path));
                    if (module == null)
                    {
                        Write(response, 404, "No service '" + segments[0] + "'.");
                        return;
                    }
                }

                var token = ZalvaviaAuthHeader.TryParse(context.Request.Headers["Authorization"], out var header)
                    ? header.Parameter
                    : context.Request.Cookies["zalvavia_user"]?.Value;
                var identity = string.IsNullOrEmpty(token) ? null : _validator.Validate(token);
                if ((identity == null || !identity.IsAuthenticated) && !module.IsAnonymous(method, path))
                {
                    response.AddHeader("WWW-Authenticate", ZalvaviaAuthHeader.Scheme);
                    Write(response, 401, "Unauthorized");
                    return;
                }

                byte[] rawBody;
                using (var buffer = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(buffer);
                    rawBody = buffer.ToArray();
                }

                var request = new ServiceRequest(method, path, context.Request.QueryString, Encoding.UTF8.GetString(rawBody),
                    identity == null ? new ClaimsPrincipal() : new ClaimsPrincipal(identity), rawBody);
                var result = module.Dispatch(request);
                foreach (var cookie in request.ResponseCookies)
                {
                    response.AppendHeader("Set-Cookie", cookie.Key + "=" + cookie.Value + "; Path=/; HttpOnly");
                }

                if (result == null)
                {
                    response.StatusCode = 204;
                    response.Close();
                    return;
                }

                if (result is byte[] bytes)
                {
                    response.ContentType = "application/octet-stream";
                    response.StatusCode = 200;
                    response.ContentLength64 = bytes.Length;
                    response.OutputStream.Write(bytes, 0, bytes.Length);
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

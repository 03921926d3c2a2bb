// Stand-in for the remote Zalvavia services: routing of one service's operations.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Claims;
using Newtonsoft.Json;
using Zalvavia.Api.Security;

namespace ZalvaviaServices
{
    public class ServiceRequest
    {
        public ServiceRequest(string method, string[] path, NameValueCollection query, string body, ClaimsPrincipal user, byte[] rawBody = null)
        {
            Method = method;
            Path = path;
            Query = query;
            Body = body;
            User = user;
            RawBody = rawBody;
        }

        public string Method { get; }

        /// <summary>
        /// Path segments after the service name.
        /// </summary>
        public string[] Path { get; }

        public NameValueCollection Query { get; }

        public string Body { get; }

        /// <summary>
        /// The body as sent (an uploaded file).
        /// </summary>
        public byte[] RawBody { get; }

        /// <summary>
        /// Cookies the answer sets (name, value), e.g. the session cookie of a login.
        /// </summary>
        public List<KeyValuePair<string, string>> ResponseCookies { get; } = new List<KeyValuePair<string, string>>();

        public ClaimsPrincipal User { get; }

        /// <summary>
        /// Values of the route's {name} segments.
        /// </summary>
        public Dictionary<string, string> RouteValues { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string this[string routeValue] => RouteValues[routeValue];

        /// <summary>
        /// Id of the user the token belongs to.
        /// </summary>
        public int UserId => User.Id();

        public string QueryString(string name) => Query[name];

        public string[] QueryValues(string name) => Query.GetValues(name) ?? new string[0];

        public int? QueryInt(string name) => Query[name] == null ? (int?)null : int.Parse(Query[name], CultureInfo.InvariantCulture);

        public bool? QueryBool(string name) => Query[name] == null ? (bool?)null : bool.Parse(Query[name]);

        public DateTimeOffset? QueryDate(string name) => Query[name] == null ? (DateTimeOffset?)null : DateTimeOffset.Parse(Query[name], CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One service: its name (the first path segment), its JSON form and its routes
    /// ("VERB path/{value}/..."), each answered by a handler; a handler's null result answers 204, a byte[]
    /// result is sent as the raw body. Anonymous routes are served without a token.
    /// </summary>
    public abstract class ServiceModule
    {
        private readonly List<(string Method, string[] Template, Func<ServiceRequest, object> Handler, bool Anonymous)> _routes = new List<(string, string[], Func<ServiceRequest, object>, bool)>();

        protected ServiceModule(string name, JsonSerializerSettings jsonSettings)
        {
            Name = name;
            JsonSettings = jsonSettings;
        }

        public string Name { get; }

        public JsonSerializerSettings JsonSettings { get; }

        protected void Route(string method, string template, Func<ServiceRequest, object> handler, bool anonymous = false)
        {
            _routes.Add((method, template.Split('/'), handler, anonymous));
        }

        /// <summary>
        /// Whether a route answers the method and path (path segments after the service name).
        /// </summary>
        public bool Handles(string method, string[] path) => Find(method, path, null) != null;

        public bool IsAnonymous(string method, string[] path) => Find(method, path, null)?.Anonymous == true;

        public object Dispatch(ServiceRequest request)
        {
            var route = Find(request.Method, request.Path, request.RouteValues);
            if (route == null)
            {
                throw new ServiceException(404, $"No operation {request.Method} {string.Join("/", request.Path)} in {Name}.");
            }

            return route.Value.Handler(request);
        }

        private (string Method, string[] Template, Func<ServiceRequest, object> Handler, bool Anonymous)? Find(string method, string[] path, Dictionary<string, string> routeValues)
        {
            // Literal segments win over {value} segments, so "jobs/abort" is not taken for "jobs/{jobId}".
            foreach (var route in _routes.Where(r => r.Method == method && r.Template.Length == path.Length)
                         .OrderByDescending(r => r.Template.Count(s => !s.StartsWith("{"))))
            {
                routeValues?.Clear();
                var match = true;
                for (int i = 0; i < route.Template.Length && match; i++)
                {
                    if (route.Template[i].StartsWith("{"))
                    {
                        if (routeValues != null)
                        {
                            routeValues[route.Template[i].Trim('{', '}')] = path[i];
                        }
                    }
                    else
                    {
                        match = string.Equals(route.Template[i], path[i], StringComparison.OrdinalIgnoreCase);
                    }
                }

                if (match)
                {
                    return route;
                }
            }

            return null;
        }

        protected T Body<T>(ServiceRequest request) => JsonConvert.DeserializeObject<T>(request.Body, JsonSettings);

        /// <summary>
        /// Reads &lt;dataFolder&gt;/&lt;Name&gt;.json when the folder and file exist, else a new T.
        /// </summary>
        protected T LoadData<T>(string dataFolder) where T : new()
        {
            var file = dataFolder == null ? null : System.IO.Path.Combine(dataFolder, Name + ".json");
            return file != null && File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file), JsonSettings) : new T();
        }

        /// <summary>
        /// Case-insensitive comparison where '*' stands for any text (wildcard mode) or exact (otherwise).
        /// </summary>
        protected static bool Matches(string value, string pattern, bool wildcard)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return true;
            }

            if (!wildcard)
            {
                return string.Equals(value, pattern, StringComparison.OrdinalIgnoreCase);
            }

            var regex = "^" + string.Join(".*", pattern.Split('*').Select(System.Text.RegularExpressions.Regex.Escape)) + "$";
            return value != null && System.Text.RegularExpressions.Regex.IsMatch(value, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }
    }
}

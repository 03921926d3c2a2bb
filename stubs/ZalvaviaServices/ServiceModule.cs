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
        public ServiceRequest(string method, string[] path, NameValueCollection query, string body, ClaimsPrincipal user)
        {
            Method = method;
            Path = path;
            Query = query;
            Body = body;
            User = user;
        }

        public string Method { get; }

        /// <summary>
        /// Path segments after the service name.
        /// </summary>
        public string[] Path { get; }

        public NameValueCollection Query { get; }

        public string Body { get; }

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
    /// ("VERB path/{value}/..."), each answered by a handler; a handler's null result answers 204.
    /// </summary>
    public abstract class ServiceModule
    {
        private readonly List<(string Method, string[] Template, Func<ServiceRequest, object> Handler)> _routes = new List<(string, string[], Func<ServiceRequest, object>)>();

        protected ServiceModule(string name, JsonSerializerSettings jsonSettings)
        {
            Name = name;
            JsonSettings = jsonSettings;
        }

        public string Name { get; }

        public JsonSerializerSettings JsonSettings { get; }

        protected void Route(string method, string template, Func<ServiceRequest, object> handler)
        {
            _routes.Add((method, template.Split('/'), handler));
        }

        public object Dispatch(ServiceRequest request)
        {
            // Literal segments win over {value} segments, so "jobs/abort" is not taken for "jobs/{jobId}".
            foreach (var route in _routes.Where(r => r.Method == request.Method && r.Template.Length == request.Path.Length)
                         .OrderByDescending(r => r.Template.Count(s => !s.StartsWith("{"))))
            {
                request.RouteValues.Clear();
                var match = true;
                for (int i = 0; i < route.Template.Length && match; i++)
                {
                    if (route.Template[i].StartsWith("{"))
                    {
                        request.RouteValues[route.Template[i].Trim('{', '}')] = request.Path[i];
                    }
                    else
                    {
                        match = string.Equals(route.Template[i], request.Path[i], StringComparison.OrdinalIgnoreCase);
                    }
                }

                if (match)
                {
                    return route.Handler(request);
                }
            }

            throw new ServiceException(404, $"No operation {request.Method} {string.Join("/", request.Path)} in {Name}.");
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

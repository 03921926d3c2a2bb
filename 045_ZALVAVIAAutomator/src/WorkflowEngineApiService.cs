/*
 * Hosts an HttpListener at one prefix and maps each request to a call on IWorkflowEngineListener.
 * Start opens the listener and a background thread that accepts requests. Each request is handled
 * on the thread pool: the path after the endpoint, lower-cased, names the operation, and the JSON
 * body supplies the arguments by name. The result is returned as JSON. An unknown operation
 * answers 404, any other failure answers 500, and both send the exception message as a JSON
 * string. Dispose closes the listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZALVAVIA.Automator
{
    /// <summary>
    /// The engine's REST listener: serves IWorkflowEngineListener at the endpoint
    /// (engine_listener_endpoint with the listener id). Each operation is a POST to
    /// {endpoint}/{area}/{operation} with the arguments by name in a JSON body, as the
    /// WorkflowEngine.API.Client.v1 clients send them; the answer is the JSON result.
    /// </summary>
    public class WorkflowEngineApiService : IDisposable
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowEngineApiService>);
        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// XmlNodeConverter lets results that are XmlNode values be written as JSON.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { Converters = { new Newtonsoft.Json.Converters.XmlNodeConverter() } };

        private readonly string _endpoint;
        private readonly IWorkflowEngineListener _engine;
        private HttpListener _listener;

        public WorkflowEngineApiService(string endpoint, IWorkflowEngineListener engine)
        {
            _endpoint = endpoint.TrimEnd('/') + "/";
            _engine = engine;
        }

        /// <summary>
        /// A listener that cannot start (the port is taken, for example) is logged, and the engine
        /// goes on without its REST API.
        /// </summary>
        public void Start()
        {
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add(_endpoint);
                _listener.Start();
                // The listener is started before the thread, so Listen sees IsListening true. The
                // thread is a background thread, so it does not keep the process alive.
                new Thread(Listen) { IsBackground = true, Name = "WorkflowEngineApiService" }.Start();
                Logger.Info(handler => handler("Workflow engine API listens at {0}", _endpoint));
            }
            catch (Exception ex)
            {
                Logger.Error(handler => handler("Workflow engine API could not start at {0}", _endpoint), ex);
                // Clearing the field leaves Dispose nothing to close; no accept thread was
                // started.
                _listener = null;
            }
        }

        private void Listen()
        {
            // A local copy keeps the loop running on the same listener even after Dispose nulls
            // the field.
            var listener = _listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch
                {
                    // GetContext throws once the listener is closed. Any exception here ends the
                    // thread, and no further requests are accepted.
                    return;
                }
                // Handing each request to the pool keeps a slow engine call from blocking new
                // requests, so engine calls can run concurrently.
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            string answer;
            try
            {
                var operation = context.Request.Url.AbsolutePath.Substring(new Uri(_endpoint).AbsolutePath.Length).Trim('/').ToLowerInvariant();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                // An empty body becomes an empty object, so runall needs no body. Absent string
                // arguments then read as null, while a cast to bool or int on an absent argument
                // throws and the request answers 500.
                var args = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                // Operations that return nothing are sent as the JSON literal null.
                answer = JsonConvert.SerializeObject(Invoke(operation, args), JsonSettings);
            }
            catch (KeyNotFoundException ex)
            {
                // Every KeyNotFoundException answers 404, including one raised inside an engine
                // call.
                status = 404;
                answer = JsonConvert.SerializeObject(ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Error("Workflow engine API call failed", ex);
                // Only this branch logs; a 404 is not logged.
                status = 500;
                answer = JsonConvert.SerializeObject(ex.Message);
            }

            try
            {
                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                // The content length is set from the encoded bytes before they are written, so it
                // matches the body.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                // A failure while writing, such as a client that has gone away, is only logged.
                Logger.Error("Workflow engine API answer failed", ex);
            }
        }

        /// <summary>
        /// Operation names match case-insensitively because the path was lower-cased, but argument
        /// names are looked up exactly as written, mixing camelCase and PascalCase as each case
        /// shows.
        /// </summary>
        private object Invoke(string operation, JObject a)
        {
            switch (operation)
            {
                case "workflowengine/sendsignal": return _engine.SendSignal((string)a["signal"]);
                case "workflowengine/abort": _engine.Abort((bool)a["keepReports"]); return null;
                case "workflowengine/get": return _engine.Get((string)a["Key"], (string)a["DefaultValue"]);
                case "workflowengine/set": _engine.Set((string)a["Key"], ToObject(a["Value"])); return null;
                case "workflowengine/setactionparam":
                    _engine.SetActionParam((string)a["RuleGuid"], (int)a["ParamIndex"], (string)a["ParamName"], ToObject(a["Value"]), (bool)a["IsAdvancedMode"]);
                    return null;
                case "workflowengine/reset":
                    _engine.Reset((bool)a["IsResetExtensions"], (bool)a["IsResetProfileVariables"], (bool)a["IsResetRuntimeVariables"], (bool)a["IsInitEngine"]);
                    return null;
                case "workflowengine/runall": _engine.RunAll(); return null;
                case "workflowengine/runitem": _engine.RunItem((string)a["itemGUID"]); return null;
                case "workflowengine/runmodule": _engine.RunModule((string)a["moduleFile"], (bool)a["isLoopContext"]); return null;
                case "workflowengine/runfromitem": _engine.RunFromItem((string)a["itemGUID"]); return null;
                case "workflowengine/resume":
                    // ValuesToSet may be absent, and the engine then receives null.
                    _engine.Resume((string)a["ItemGuid"], a["ValuesToSet"]?.ToObject<Dictionary<string, object>>());
                    return null;
                case "workflowengine/getenginestatus": return _engine.GetEngineStatus();
                case "workflowengine/loadprofile": _engine.LoadProfile((string)a["profile"], (string)a["culture"]); return null;
                case "workflowengine/getxmlreport": return _engine.GetXmlReport((string)a["reportName"]);
                case "workflowengine/log": _engine.Log((string)a["Text"], (bool)a["IsError"]); return null;
                case "system/isreadyforadam": return _engine.IsReadyForAdam();
                case "system/setupapplication":
                    _engine.SetupApplication((string)a["PathOrDescription"], (string)a["Sequence"], (string)a["ReportPath"], (string)a["ReportFormat"]);
                    return null;
                case "system/createreportsnapshot": return _engine.CreateReportSnapshot((bool)a["isAbort"]);
                case "system/configurelogging":
                    // Nullable casts let IsEnabled and IsDebug be absent or null without throwing.
                    _engine.ConfigureLogging((string)a["LogFile"], (bool?)a["IsEnabled"], (bool?)a["IsDebug"], (string)a["LogLevel"]);
                    return null;
                case "results/getresults": return _engine.GetResults((bool)a["returnSummaryReport"]);
                case "results/getresultdetails": return _engine.GetResultDetails();
                case "results/getgroupresults": return _engine.GetGroupResults((string)a["guid"]);
                case "results/getactivityresults": return _engine.GetActivityResults((string)a["guid"]);
                case "results/getactivityresultdetails": return _engine.GetActivityResultDetails((string)a["guid"], (bool)a["returnFullDetails"]);
                case "resources/loadcustomresources":
                    _engine.LoadCustomResources((string)a["ResName"], (string)a["Culture"], (string)a["ResxPath"], (bool)a["LogErrors"], (string)a["Scope"]);
                    return null;
                case "resources/loadcustomresourcesbool":
                    return _engine.LoadCustomResourcesBool((string)a["ResName"], (string)a["Culture"], (string)a["ResxPath"], (bool)a["LogErrors"], (string)a["Scope"]);
                case "resources/purgeresources": _engine.PurgeResources((string)a["Culture"], (string)a["ResName"], (string)a["Scope"]); return null;
                case "resources/purgeresourcesbool": return _engine.PurgeResourcesBool((string)a["Culture"], (string)a["ResName"], (string)a["Scope"]);
                default: throw new KeyNotFoundException("Unknown operation " + operation);
            }
        }

        private static object ToObject(JToken token)
        {
            // A primitive gives its CLR value, so 5 gives a long and JSON null gives null. An
            // object or array gives compact JSON text, so [1,2] gives "[1,2]". An absent token
            // also gives null.
            return token is JValue value ? value.Value : token?.ToString(Formatting.None);
        }

        public void Dispose()
        {
            try
            {
                // Closing the listener makes the blocked GetContext throw, which ends Listen.
                // Errors are ignored, and nulling the field makes a second Dispose do nothing.
                _listener?.Close();
            }
            catch
            {
                // ignored
            }
            _listener = null;
        }
    }
}

/*
 * Implements IWorkflowEngineListener over HTTP by delegating its calls to four generated API
 * clients, covering workflow-engine operations, system setup and logging, result queries, and
 * resource loading. All four share the caller's HttpClient and the same listener base URL, which
 * are fixed once the constructor has run. Most methods pack their arguments into a request object
 * and pass the reply back unchanged. GetGroupResults instead copies its reply into Severity
 * objects.
 */
using System.Collections.Generic;
using System.Net.Http;
using WorkflowEngine.API.Client.v1;

namespace ZALVAVIA.Automator
{
    public class WorkflowEngineListenerRestClient : IWorkflowEngineListener
    {
        private readonly ResourcesClient _resourcesClient;
        private readonly ResultsClient _resultsClient;
        private readonly SystemClient _systemClient;
        private readonly WorkflowEngine.API.Client.v1.WorkflowEngineClient _wfeClient;

        /// <summary>
        /// The HttpClient is shared with the caller; its headers, timeout and lifetime apply to all
        /// four clients alike.
        /// </summary>
        public WorkflowEngineListenerRestClient(HttpClient client, string listenerUrl)
        {
            _resourcesClient = new ResourcesClient(client) { BaseUrl = listenerUrl };
            _resultsClient = new ResultsClient(client) { BaseUrl = listenerUrl };
            _systemClient = new SystemClient(client) { BaseUrl = listenerUrl };
            _wfeClient = new WorkflowEngine.API.Client.v1.WorkflowEngineClient(client) { BaseUrl = listenerUrl };
        }

        public string SendSignal(string signal)
        {
            return _wfeClient.SendSignal(signal);
        }

        public bool IsReadyForAdam()
        {
            return _systemClient.IsReadyForAdam();
        }

        public void Abort(bool keepReports)
        {
            _wfeClient.Abort(keepReports);
        }

        /// <summary>
        /// defaultValue is cast to string, so a non-string value throws InvalidCastException before
        /// any request is sent, while null passes through as a null DefaultValue.
        /// </summary>
        public object Get(string key, object defaultValue)
        {
            var request = new GetSettingRequest { Key = key, DefaultValue = (string)defaultValue };
            return _wfeClient.Get(request);
        }

        /// <summary>
        /// Unlike Get, the value is sent as an object without conversion, which leaves its encoding
        /// to the generated client's serializer.
        /// </summary>
        public void Set(string key, object value)
        {
            var request = new SetRequest { Key = key, Value = value };
            _wfeClient.Set(request);
        }

        /// <summary>
        /// Identifies the parameter of the rule given by ruleGUID by both paramIndex and paramName,
        /// and isAdvancedMode travels in the same request.
        /// </summary>
        public void SetActionParam(string ruleGUID, int paramIndex, string paramName, object value, bool isAdvancedMode)
        {
            var request = new SetActionParamRequest()
            {
                RuleGuid = ruleGUID,
                ParamIndex = paramIndex,
                ParamName = paramName,
                Value = value,
                IsAdvancedMode = isAdvancedMode
            };
            _wfeClient.SetActionParam(request);
        }

        /// <summary>
        /// The three reset flags must be given. isInitEngine defaults to false, so a plain reset
        /// does not also request engine initialisation.
        /// </summary>
        public void Reset(bool isResetExtensions, bool isResetProfileVariables, bool isResetRuntimeVariables, bool isInitEngine = false)
        {
            var request = new ResetRequest
            {
                IsResetExtensions = isResetExtensions,
                IsResetProfileVariables = isResetProfileVariables,
                IsResetRuntimeVariables = isResetRuntimeVariables,
                IsInitEngine = isInitEngine
            };
            _wfeClient.Reset(request);
        }

        public void RunAll()
        {
            _wfeClient.RunAll();
        }

        public void RunItem(string itemGUID)
        {
            _wfeClient.RunItem(itemGUID);
        }

        public void RunModule(string moduleFile, bool isLoopContext)
        {
            _wfeClient.RunModule(moduleFile, isLoopContext);
        }

        public void RunFromItem(string itemGUID)
        {
            _wfeClient.RunFromItem(itemGUID);
        }

        /// <summary>
        /// Sends the item to resume from together with the values to set. The dictionary goes
        /// as-is, so its values must be serializable by the generated client.
        /// </summary>
        public void Resume(string itemGUID, Dictionary<string, object> valuesToSet)
        {
            var request = new ResumeRequest { ItemGuid = itemGUID, ValuesToSet = valuesToSet };
            _wfeClient.Resume(request);
        }

        public string GetEngineStatus()
        {
            return _wfeClient.GetEngineStatus();
        }

        public void LoadProfile(string profile, string culture)
        {
            _wfeClient.LoadProfile(profile, culture);
        }

        /// <summary>
        /// Application setup goes to the system client rather than the workflow-engine client,
        /// alongside report snapshots and logging configuration.
        /// </summary>
        public void SetupApplication(string pathOrDescription, string sequence, string reportPath, string reportFormat)
        {
            var request = new SetupApplicationRequest
            {
                PathOrDescription = pathOrDescription,
                Sequence = sequence,
                ReportFormat = reportFormat,
                ReportPath = reportPath
            };
            _systemClient.SetupApplication(request);
        }

        public string CreateReportSnapshot(bool isAbort = false)
        {
            return _systemClient.CreateReportSnapshot(isAbort);
        }

        /// <summary>
        /// returnSummaryReport defaults to true, and the result string is returned exactly as the
        /// results client gives it.
        /// </summary>
        public string GetResults(bool returnSummaryReport = true)
        {
            return _resultsClient.GetResults(returnSummaryReport);
        }

        public string GetResultDetails()
        {
            return _resultsClient.GetResultDetails();
        }

        /// <summary>
        /// Copies each returned group result field by field into a new Severity, so callers get the
        /// shared entity type instead of the generated one. An empty reply yields an empty list.
        /// </summary>
        public List<Severity> GetGroupResults(string guid)
        {
            var groupResults = _resultsClient.GetGroupResults(guid);
            var result = new List<Severity>();
            foreach (var item in groupResults)
            {
                result.Add(new Severity { Color = item.Color, Counter = item.Counter, I18N = item.I18N, Level = item.Level, Name = item.Name });
            }
            return result;
        }

        public ActivityResults GetActivityResults(string guid)
        {
            return (ActivityResults)(object)_resultsClient.GetActivityResults(guid);
        }

        public string GetActivityResultDetails(string guid, bool returnFullDetails)
        {
            return _resultsClient.GetActivityResultDetails(guid, returnFullDetails);
        }
        public string GetXmlReport(string reportName)
        {
            return _wfeClient.GetXmlReport(reportName);
        }

        /// <summary>
        /// Every argument is optional and nullable, and unset ones are sent as null; for example,
        /// ConfigureLogging(isDebug: true) sends only IsDebug with a value.
        /// </summary>
        public void ConfigureLogging(string logFile = null, bool? isEnabled = null, bool? isDebug = null, string logLevel = null)
        {
            var request = new ConfigureLoggingRequest
            {
                LogFile = logFile,
                IsEnabled = isEnabled,
                IsDebug = isDebug,
                LogLevel = logLevel
            };
            _systemClient.ConfigureLogging(request);
        }

        public void Log(string text, bool isError = false)
        {
            var request = new LogRequest
            {
                IsError = isError,
                Text = text
            };
            _wfeClient.Log(request);
        }

        /// <summary>
        /// Sends the same request as LoadCustomResourcesBool, but calls the endpoint that returns
        /// no value.
        /// </summary>
        public void LoadCustomResources(string resName, string culture, string resxPath, bool logErrors = true, string scope = null)
        {
            var request = new LoadCustomResourcesRequest
            {
                ResName = resName,
                Culture = culture,
                ResxPath = resxPath,
                LogErrors = logErrors,
                Scope = scope
            };
            _resourcesClient.LoadCustomResources(request);
        }

        public void PurgeResources(string culture, string resName, string scope = null)
        {
            var request = new PurgeResourcesRequest
            {
                Culture = culture,
                ResName = resName,
                Scope = scope
            };
            _resourcesClient.PurgeResources(request);
        }

        /// <summary>
        /// Sends the same request as PurgeResources to a separate endpoint that reports success as
        /// a bool.
        /// </summary>
        public bool PurgeResourcesBool(string culture, string resName, string scope = null)
        {
            var request = new PurgeResourcesRequest
            {
                Culture = culture,
                ResName = resName,
                Scope = scope
            };
            return _resourcesClient.PurgeResourcesBool(request);
        }

        /// <summary>
        /// Mirrors LoadCustomResources, with logErrors defaulting to true and scope to null, as in
        /// the void overload.
        /// </summary>
        public bool LoadCustomResourcesBool(string resName, string culture, string resxPath, bool logErrors = true, string scope = null)
        {
            var request = new LoadCustomResourcesRequest
            {
                ResName = resName,
                Culture = culture,
                ResxPath = resxPath,
                LogErrors = logErrors,
                Scope = scope
            };
            return _resourcesClient.LoadCustomResourcesBool(request);
        }

        public void Close()
        {
        }
    }
}

using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVAVIA.Automator;

namespace WorkflowEngine.API.Client.v1
{
    /// <summary>
    /// Base of the engine listener's REST clients. Every operation is a POST to
    /// {BaseUrl}/{area}/{operation} whose JSON body holds the arguments by name; the answer is the
    /// JSON result, empty for void operations. WorkflowEngineApiService serves the same routes.
    /// </summary>
    public abstract class WorkflowEngineClientBase
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { Converters = { new Newtonsoft.Json.Converters.XmlNodeConverter() } };

        private readonly HttpClient _httpClient;
        private readonly string _area;

        protected WorkflowEngineClientBase(HttpClient httpClient, string area)
        {
            _httpClient = httpClient;
            _area = area;
        }

        public string BaseUrl { get; set; }

        protected T Invoke<T>(string operation, object arguments)
        {
            var json = Invoke(operation, arguments);
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json, JsonSettings);
        }

        protected string Invoke(string operation, object arguments)
        {
            var url = BaseUrl.TrimEnd('/') + "/" + _area + "/" + operation;
            var content = new StringContent(JsonConvert.SerializeObject(arguments ?? new object()), Encoding.UTF8, "application/json");
            return Task.Run(async () =>
            {
                using (var response = await _httpClient.PostAsync(url, content).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {body}");
                    }
                    return body;
                }
            }).GetAwaiter().GetResult();
        }
    }

    public class WorkflowEngineClient : WorkflowEngineClientBase
    {
        public WorkflowEngineClient(HttpClient httpClient) : base(httpClient, "workflowengine") { }

        public string SendSignal(string signal) => Invoke<string>("sendsignal", new { signal });
        public void Abort(bool keepReports) => Invoke("abort", new { keepReports });
        public object Get(GetSettingRequest request)
        {
            var token = Invoke<JToken>("get", request);
            return token is JValue value ? value.Value : token?.ToString(Formatting.None);
        }
        public void Set(SetRequest request) => Invoke("set", request);
        public void SetActionParam(SetActionParamRequest request) => Invoke("setactionparam", request);
        public void Reset(ResetRequest request) => Invoke("reset", request);
        public void RunAll() => Invoke("runall", null);
        public void RunItem(string itemGUID) => Invoke("runitem", new { itemGUID });
        public void RunModule(string moduleFile, bool isLoopContext) => Invoke("runmodule", new { moduleFile, isLoopContext });
        public void RunFromItem(string itemGUID) => Invoke("runfromitem", new { itemGUID });
        public void Resume(ResumeRequest request) => Invoke("resume", request);
        public string GetEngineStatus() => Invoke<string>("getenginestatus", null);
        public void LoadProfile(string profile, string culture) => Invoke("loadprofile", new { profile, culture });
        public string GetXmlReport(string reportName) => Invoke<string>("getxmlreport", new { reportName });
        public void Log(LogRequest request) => Invoke("log", request);
    }

    public class SystemClient : WorkflowEngineClientBase
    {
        public SystemClient(HttpClient httpClient) : base(httpClient, "system") { }

        public bool IsReadyForAdam() => Invoke<bool>("isreadyforadam", null);
        public void SetupApplication(SetupApplicationRequest request) => Invoke("setupapplication", request);
        public string CreateReportSnapshot(bool isAbort) => Invoke<string>("createreportsnapshot", new { isAbort });
        public void ConfigureLogging(ConfigureLoggingRequest request) => Invoke("configurelogging", request);
    }

    public class ResultsClient : WorkflowEngineClientBase
    {
        public ResultsClient(HttpClient httpClient) : base(httpClient, "results") { }

        public string GetResults(bool returnSummaryReport) => Invoke<string>("getresults", new { returnSummaryReport });
        public string GetResultDetails() => Invoke<string>("getresultdetails", null);
        public ICollection<WorkflowEngine.API.Contracts.Severity> GetGroupResults(string guid) => Invoke<List<WorkflowEngine.API.Contracts.Severity>>("getgroupresults", new { guid });
        public ActivityResults GetActivityResults(string guid) => Invoke<ActivityResults>("getactivityresults", new { guid });
        public string GetActivityResultDetails(string guid, bool returnFullDetails) => Invoke<string>("getactivityresultdetails", new { guid, returnFullDetails });
    }

    public class ResourcesClient : WorkflowEngineClientBase
    {
        public ResourcesClient(HttpClient httpClient) : base(httpClient, "resources") { }

        public void LoadCustomResources(LoadCustomResourcesRequest request) => Invoke("loadcustomresources", request);
        public void PurgeResources(PurgeResourcesRequest request) => Invoke("purgeresources", request);
        public bool PurgeResourcesBool(PurgeResourcesRequest request) => Invoke<bool>("purgeresourcesbool", request);
        public bool LoadCustomResourcesBool(LoadCustomResourcesRequest request) => Invoke<bool>("loadcustomresourcesbool", request);
    }
}

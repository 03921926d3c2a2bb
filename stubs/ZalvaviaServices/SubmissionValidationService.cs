// Stand-in for the remote submission validation services (the forms of validation sessions).
using System.Collections.Generic;
using Zalvavia.SubmissionValidationServices.API.Client.v4;

namespace ZalvaviaServices
{
    /// <summary>
    /// The settings users entered in the forms of a validation session's workflow nodes, seeded from
    /// SubmissionValidationServices.json in the data folder ({"sessions": {sessionId: {nodeId: {control: [values]}}}}).
    /// </summary>
    public class SubmissionValidationService : ServiceModule
    {
        public class Data
        {
            public Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>> Sessions { get; set; } =
                new Dictionary<string, Dictionary<string, Dictionary<string, List<string>>>>();
        }

        public SubmissionValidationService(string dataFolder = null) : base("SubmissionValidationServices", SubmissionValidationServicesClient.JsonSettings)
        {
            Store = LoadData<Data>(dataFolder);
            Route("GET", "api/v4/sessions/{sessionId}/nodes/{nodeId}/settings", r =>
            {
                lock (Store)
                {
                    return Store.Sessions.TryGetValue(r["sessionId"], out var nodes) && nodes.TryGetValue(r["nodeId"], out var controls)
                        ? new { controlDictionary = controls }
                        : throw ServiceException.NotFound($"Settings of node {r["nodeId"]} in session {r["sessionId"]}");
                }
            });
        }

        public Data Store { get; }
    }
}

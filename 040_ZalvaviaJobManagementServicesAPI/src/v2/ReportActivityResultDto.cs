namespace Zalvavia.JobManagementServices.API.v2
{
    #pragma warning disable // Disable all warnings

    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ReportActivityResultDto 
    {
        /// <summary>
        /// Gets or sets the id of the job.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("jobId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string JobId { get; set; }

        /// <summary>
        /// Gets or sets the name of the result severity.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("severityName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SeverityName { get; set; }

        /// <summary>
        /// Gets or sets the level of the result severity.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("severityLevel", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SeverityLevel { get; set; }

        /// <summary>
        /// Gets or sets the count associated with this result.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("count", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Count { get; set; }

        /// <summary>
        /// Gets or sets the name of the finding.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("findingName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FindingName { get; set; }

        /// <summary>
        /// Gets or sets the path of the finding.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("findingPath", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FindingPath { get; set; }

        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings());
        }
        
        public static ReportActivityResultDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReportActivityResultDto>(data, new Newtonsoft.Json.JsonSerializerSettings());
        }
    
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ProblemDetails
    {
        [global::Newtonsoft.Json.JsonProperty("type", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Type { get; set; }

        [global::Newtonsoft.Json.JsonProperty("title", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Title { get; set; }

        [global::Newtonsoft.Json.JsonProperty("status", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Status { get; set; }

        [global::Newtonsoft.Json.JsonProperty("detail", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Detail { get; set; }

        [global::Newtonsoft.Json.JsonProperty("instance", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Instance { get; set; }

        [global::Newtonsoft.Json.JsonProperty("extensions", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.Dictionary<string, object> Extensions { get; set; }

        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [global::Newtonsoft.Json.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ApplicationResultDto
    {
        [global::Newtonsoft.Json.JsonProperty("applications", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ApplicationDto> Applications { get; set; }

        [global::Newtonsoft.Json.JsonProperty("totalResults", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int TotalResults { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ApplicationDto : FolderBaseDto
    {
        [global::Newtonsoft.Json.JsonProperty("pool", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Pool { get; set; }

        [global::Newtonsoft.Json.JsonProperty("lastWrite", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? LastWrite { get; set; }

        [global::Newtonsoft.Json.JsonProperty("functions", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Functions { get; set; }

        [global::Newtonsoft.Json.JsonProperty("originalFolder", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string OriginalFolder { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [JsonInheritanceAttribute("ApplicationDto", typeof(ApplicationDto))]
    [JsonInheritanceAttribute("SequenceDto", typeof(SequenceDto))]
    [JsonInheritanceAttribute("ChildSequenceDto", typeof(ChildSequenceDto))]
    [global::Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public abstract class FolderBaseDto : EntityBaseDto
    {
        [global::Newtonsoft.Json.JsonProperty("folder", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Folder { get; set; }

        [global::Newtonsoft.Json.JsonProperty("tag", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Tag { get; set; }

    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [JsonInheritanceAttribute("ApplicationDto", typeof(ApplicationDto))]
    [JsonInheritanceAttribute("SequenceDto", typeof(SequenceDto))]
    [JsonInheritanceAttribute("ChildSequenceDto", typeof(ChildSequenceDto))]
    [JsonInheritanceAttribute("ActionDto", typeof(ActionDto))]
    [JsonInheritanceAttribute("ScanActionDto", typeof(ScanActionDto))]
    [JsonInheritanceAttribute("ValidationActionDto", typeof(ValidationActionDto))]
    [JsonInheritanceAttribute("ImportActionDto", typeof(ImportActionDto))]
    [JsonInheritanceAttribute("SendActionDto", typeof(SendActionDto))]
    [global::Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public abstract class EntityBaseDto 
    {
        [global::Newtonsoft.Json.JsonProperty("id", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Id { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [JsonInheritanceAttribute("ScanActionDto", typeof(ScanActionDto))]
    [JsonInheritanceAttribute("ValidationActionDto", typeof(ValidationActionDto))]
    [JsonInheritanceAttribute("ImportActionDto", typeof(ImportActionDto))]
    [JsonInheritanceAttribute("SendActionDto", typeof(SendActionDto))]
    [global::Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ActionDto : EntityBaseDto
    {
        [global::Newtonsoft.Json.JsonProperty("executed", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime Executed { get; set; }

        [global::Newtonsoft.Json.JsonProperty("executedBy", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ExecutedBy { get; set; }

        [global::Newtonsoft.Json.JsonProperty("executedByName", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ExecutedByName { get; set; }

        [global::Newtonsoft.Json.JsonProperty("errors", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Errors { get; set; }

        [global::Newtonsoft.Json.JsonProperty("errorCount", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int ErrorCount { get; set; }

        [global::Newtonsoft.Json.JsonProperty("warnings", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Warnings { get; set; }

        [global::Newtonsoft.Json.JsonProperty("warningCount", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int WarningCount { get; set; }

        [global::Newtonsoft.Json.JsonProperty("actionType", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ActionType { get; set; }

        [global::Newtonsoft.Json.JsonProperty("results", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ActionResultDto> Results { get; set; }

        [global::Newtonsoft.Json.JsonProperty("parameters", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ActionParameterDto> Parameters { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ActionResultDto
    {
        [global::Newtonsoft.Json.JsonProperty("key", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Key { get; set; }

        [global::Newtonsoft.Json.JsonProperty("value", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public object Value { get; set; }

        [global::Newtonsoft.Json.JsonProperty("type", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        [global::Newtonsoft.Json.JsonConverter(typeof(global::Newtonsoft.Json.Converters.StringEnumConverter))]
        public ActionResultValueTypeDto Type { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ActionParameterDto
    {
        [global::Newtonsoft.Json.JsonProperty("key", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Key { get; set; }

        [global::Newtonsoft.Json.JsonProperty("value", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Value { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ScanActionDto : ActionDto
    {
        [global::Newtonsoft.Json.JsonProperty("format", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Format { get; set; }

        [global::Newtonsoft.Json.JsonProperty("version", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Version { get; set; }

        [global::Newtonsoft.Json.JsonProperty("leafCount", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int LeafCount { get; set; }

        [global::Newtonsoft.Json.JsonProperty("regionalIndexFile", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RegionalIndexFile { get; set; }

        [global::Newtonsoft.Json.JsonProperty("regionalFormat", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RegionalFormat { get; set; }

        [global::Newtonsoft.Json.JsonProperty("regionalVersion", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RegionalVersion { get; set; }

        [global::Newtonsoft.Json.JsonProperty("regionalLeafCount", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int RegionalLeafCount { get; set; }

        [global::Newtonsoft.Json.JsonProperty("applicationType", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApplicationType { get; set; }

        [global::Newtonsoft.Json.JsonProperty("applicationNumber", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApplicationNumber { get; set; }

        [global::Newtonsoft.Json.JsonProperty("sequenceNumber", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SequenceNumber { get; set; }

        [global::Newtonsoft.Json.JsonProperty("groupChildren", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<GroupChildReferenceDto> GroupChildren { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class GroupChildReferenceDto
    {
        [global::Newtonsoft.Json.JsonProperty("applicationFolder", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApplicationFolder { get; set; }

        [global::Newtonsoft.Json.JsonProperty("sequenceFolder", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SequenceFolder { get; set; }

        [global::Newtonsoft.Json.JsonProperty("applicationNumber", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApplicationNumber { get; set; }

        [global::Newtonsoft.Json.JsonProperty("submissionIds", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> SubmissionIds { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ValidationActionDto : ActionDto
    {
        [global::Newtonsoft.Json.JsonProperty("xmlReport", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string XmlReport { get; set; }

        [global::Newtonsoft.Json.JsonProperty("htmlReport", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string HtmlReport { get; set; }

        [global::Newtonsoft.Json.JsonProperty("profileName", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ProfileName { get; set; }

        [global::Newtonsoft.Json.JsonProperty("findings", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ValidationFindingDto> Findings { get; set; }

        [global::Newtonsoft.Json.JsonProperty("isHistoric", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool IsHistoric { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ValidationFindingDto
    {
        [global::Newtonsoft.Json.JsonProperty("rule", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Rule { get; set; }

        [global::Newtonsoft.Json.JsonProperty("count", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Count { get; set; }

        [global::Newtonsoft.Json.JsonProperty("severity", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public int Severity { get; set; }

        [global::Newtonsoft.Json.JsonProperty("severityDescription", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SeverityDescription { get; set; }

        [global::Newtonsoft.Json.JsonProperty("description", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Description { get; set; }

        [global::Newtonsoft.Json.JsonProperty("infos", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ValidationRuleInfoDto> Infos { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ValidationRuleInfoDto
    {
        [global::Newtonsoft.Json.JsonProperty("type", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Type { get; set; }

        [global::Newtonsoft.Json.JsonProperty("text", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Text { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ImportActionDto : ActionDto
    {
        [global::Newtonsoft.Json.JsonProperty("folderId", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FolderId { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class SendActionDto : ActionDto
    {
        [global::Newtonsoft.Json.JsonProperty("messageId", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MessageId { get; set; }

        [global::Newtonsoft.Json.JsonProperty("isHistoric", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool IsHistoric { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class SequenceDto : FolderBaseDto
    {
        [global::Newtonsoft.Json.JsonProperty("applicationId", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApplicationId { get; set; }

        [global::Newtonsoft.Json.JsonProperty("applicationFolder", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApplicationFolder { get; set; }

        [global::Newtonsoft.Json.JsonProperty("indexFile", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string IndexFile { get; set; }

        [global::Newtonsoft.Json.JsonProperty("lastWrite", Required = global::Newtonsoft.Json.Required.Default, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? LastWrite { get; set; }

        [global::Newtonsoft.Json.JsonProperty("isMaster", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool IsMaster { get; set; }

        [global::Newtonsoft.Json.JsonProperty("parentId", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ParentId { get; set; }

        [global::Newtonsoft.Json.JsonProperty("parentLocation", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ParentLocation { get; set; }

        [global::Newtonsoft.Json.JsonProperty("isSelected", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool IsSelected { get; set; }

        [global::Newtonsoft.Json.JsonProperty("actionsSummary", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public SequenceActionsSummaryDto ActionsSummary { get; set; }

        [global::Newtonsoft.Json.JsonProperty("functions", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Functions { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class SequenceActionsSummaryDto
    {
        [global::Newtonsoft.Json.JsonProperty("actionStates", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.Dictionary<string, ActionStateDto> ActionStates { get; set; }

        [global::Newtonsoft.Json.JsonProperty("childActionStates", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.Dictionary<string, ActionStateDto> ChildActionStates { get; set; }

        [global::Newtonsoft.Json.JsonProperty("runningActions", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> RunningActions { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ChildSequenceDto : FolderBaseDto
    {
        [global::Newtonsoft.Json.JsonProperty("applicationId", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApplicationId { get; set; }

        [global::Newtonsoft.Json.JsonProperty("applicationFolder", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ApplicationFolder { get; set; }

        [global::Newtonsoft.Json.JsonProperty("actionsSummary", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public SequenceActionsSummaryDto ActionsSummary { get; set; }

        [global::Newtonsoft.Json.JsonProperty("functions", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Functions { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class SequenceResultDto
    {
        [global::Newtonsoft.Json.JsonProperty("sequences", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SequenceDto> Sequences { get; set; }

        [global::Newtonsoft.Json.JsonProperty("invalidApp", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool InvalidApp { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ContainerInfoDto
    {
        [global::Newtonsoft.Json.JsonProperty("containerId", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ContainerId { get; set; }

        [global::Newtonsoft.Json.JsonProperty("folderId", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FolderId { get; set; }

        [global::Newtonsoft.Json.JsonProperty("containerTitle", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ContainerTitle { get; set; }

        [global::Newtonsoft.Json.JsonProperty("containerCreateDate", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime ContainerCreateDate { get; set; }
    }

}

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class AutomatorJobDefinitionDto
    {
        [global::Newtonsoft.Json.JsonProperty("templateId", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TemplateId { get; set; }

        [global::Newtonsoft.Json.JsonProperty("target", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Target { get; set; }

        [global::Newtonsoft.Json.JsonProperty("name", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }

        [global::Newtonsoft.Json.JsonProperty("description", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Description { get; set; }

        [global::Newtonsoft.Json.JsonProperty("allowAdditionalParameters", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool AllowAdditionalParameters { get; set; }

        [global::Newtonsoft.Json.JsonProperty("parameterMappings", Required = global::Newtonsoft.Json.Required.DisallowNull, NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<AutomatorJobParameterMappingDto> ParameterMappings { get; set; }
    }

}

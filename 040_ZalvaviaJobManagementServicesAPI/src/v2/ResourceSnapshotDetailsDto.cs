namespace Zalvavia.JobManagementServices.API.v2
{
    #pragma warning disable // Disable all warnings

    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public class ResourceSnapshotDetailsDto 
    {
        [Newtonsoft.Json.JsonProperty("sha256", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Sha256 { get; set; }

        [Newtonsoft.Json.JsonProperty("files", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Files { get; set; }

        [Newtonsoft.Json.JsonProperty("i18NCount", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int I18NCount { get; set; }

        [Newtonsoft.Json.JsonProperty("filesWithDuplicates", Required = Newtonsoft.Json.Required.Always, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>> FilesWithDuplicates { get; set; }

        public string ToJson() 
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings());
        }
        
        public static ResourceSnapshotDetailsDto FromJson(string data) 
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ResourceSnapshotDetailsDto>(data, new Newtonsoft.Json.JsonSerializerSettings());
        }
    
    }

}

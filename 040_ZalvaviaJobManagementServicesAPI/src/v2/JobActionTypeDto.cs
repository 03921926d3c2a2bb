namespace Zalvavia.JobManagementServices.API.v2
{
    #pragma warning disable // Disable all warnings

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public enum JobActionTypeDto
    {
        [System.Runtime.Serialization.EnumMember(Value = @"abort")]
        Abort = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"archive")]
        Archive = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"unarchive")]
        Unarchive = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"delete")]
        Delete = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"restart")]
        Restart = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"assign")]
        Assign = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"pause")]
        Pause = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"resume")]
        Resume = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"history")]
        History = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"edit")]
        Edit = 9,
        [System.Runtime.Serialization.EnumMember(Value = @"duplicate")]
        Duplicate = 10,
        [System.Runtime.Serialization.EnumMember(Value = @"trigger")]
        Trigger = 11,
    }

}

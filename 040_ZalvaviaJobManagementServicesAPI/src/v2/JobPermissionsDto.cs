namespace Zalvavia.JobManagementServices.API.v2
{
    #pragma warning disable // Disable all warnings

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    [System.Flags]
    public enum JobPermissionsDto
    {
        [System.Runtime.Serialization.EnumMember(Value = @"none")]
        None = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"view")]
        View = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"control")]
        Control = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"delete")]
        Delete = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"all")]
        All = 16,
    }

}

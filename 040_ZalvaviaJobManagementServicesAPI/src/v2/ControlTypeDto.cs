namespace Zalvavia.JobManagementServices.API.v2
{
    #pragma warning disable // Disable all warnings

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.19.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v11.0.0.0))")]
    public enum ControlTypeDto
    {
        [System.Runtime.Serialization.EnumMember(Value = @"TEXT")]
        Text = 0,
        [System.Runtime.Serialization.EnumMember(Value = @"NUMERIC")]
        Numeric = 1,
        [System.Runtime.Serialization.EnumMember(Value = @"BOOLEAN")]
        Boolean = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"DATE")]
        Date = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"DATETIME")]
        DateTime = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"TIME")]
        Time = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"SELECT")]
        Select = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"MULTISELECT")]
        MultiSelect = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"TEXTAREA")]
        Textarea = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"THREESTATE")]
        ThreeState = 9,
        [System.Runtime.Serialization.EnumMember(Value = @"TABLE")]
        Table = 10,
        [System.Runtime.Serialization.EnumMember(Value = @"USER")]
        User = 11,
        [System.Runtime.Serialization.EnumMember(Value = @"STORAGELOCATION")]
        StorageLocation = 12,
        [System.Runtime.Serialization.EnumMember(Value = @"HYPERLINK")]
        Hyperlink = 13,
    }

}

/*
 * Defines the enumerations exchanged through the legacy v3 data contracts, each marked with
 * DataContract so that serializers write members by their EnumMember names. The contract Name on
 * each enum, not the C# type name, is what appears on the wire, so renaming either one changes the
 * contract that clients see. The enums share no state and need no order of calls.
 */
namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3;

using System;
using System.Runtime.Serialization;

[DataContract(Name = "GetCMSDocumentKey")]
public enum GetCMSDocumentKeyEnumDTO
{
    [EnumMember]
    DCTMObjectId
}

[DataContract(Name = "InfoBrokerDirectCommand")]
public enum InfoBrokerDirectCommandEnumDTO
{
    [EnumMember]
    ClearCache
}

[Flags]
[DataContract(Name = "ItemPermissions")]
public enum ItemPermissionsEnumDTO
{
    /// <summary>
    /// None is zero, so HasFlag(None) is true for any value; test for it with equality instead.
    /// </summary>
    [EnumMember] None = 0,
    [EnumMember] View = 1 << 1,
    [EnumMember] EditAttributes = 1 << 1,
    [EnumMember] SetCurrentVersion = 1 << 2,
    [EnumMember] CreateNewVersion = 1 << 3,
    [EnumMember] ChangeVersionNo = 1 << 5,
    [EnumMember] CreateNewRendition = 1 << 5,
    [EnumMember] Approve = 1 << 6,
    [EnumMember] Release = 1 << 7,
    [EnumMember] Lock = 1 << 9,
    [EnumMember] ChangeDocumentType = 1 << 9,
    [EnumMember] ChangeOwner = 1 << 10,
    [EnumMember] SetPermission = 1 << 11,
    [EnumMember] Delete = 1 << 13,
    [EnumMember] SetAnnotation = 1 << 13,
    [EnumMember] SetHyperlink = 1 << 14,
    [EnumMember] EditContent = 1 << 15,
    [EnumMember] CheckOut = 1 << 17,
    [EnumMember] ProcessAnnotation = 1 << 17,
    [EnumMember] Process = 1 << 18,
    [EnumMember] ProcessHyperlink = 1 << 19,
    /// <summary>
    /// All is int.MaxValue, which sets bits 0 through 30, so a check such as (All &amp; Delete) ==
    /// Delete holds for every permission listed here.
    /// </summary>
    [EnumMember] All = int.MaxValue
}

[DataContract(Name = "JobState")]
public enum JobStateDTO
{
    /// <summary>
    /// Pending is 0, so a JobStateDTO field that is never set reads as Pending.
    /// </summary>
    [EnumMember]
    Pending,
    [EnumMember]
    Running,
    [EnumMember]
    Aborted,
    [EnumMember]
    Failed,
    [EnumMember]
    CompletedSuccess,
}

[DataContract(Name = "ObjectLevels")]
public enum ObjectLevelsEnumDTO
{
    [EnumMember]
    Document,
    [EnumMember]
    Version,
    [EnumMember]
    Object,
    /// <summary>
    /// None and Unknown lack EnumMember, so they are outside the data contract, and
    /// DataContractSerializer throws when asked to serialize either one.
    /// </summary>
    None,
    Unknown
}

[DataContract(Name = "RenditionSelection")]
public enum RenditionSelectionDTO
{
    [EnumMember]
    PDF,
    [EnumMember]
    Original,
    [EnumMember]
    Selected
}

[DataContract(Name = "CMSSystemType")]
public enum SystemTypeEnumDTO
{
    /// <summary>
    /// Unknown is 0, the default value for a system type that is never assigned.
    /// </summary>
    [EnumMember]
    Unknown,
    [EnumMember]
    Unittests,
    [EnumMember]
    Filepool,
    [EnumMember]
    CDPool,
    [EnumMember]
    HTTP,
    [EnumMember]
    FTP,
    [EnumMember]
    Internal,
    [EnumMember]
    PoolManager,
    [EnumMember]
    Documentum,
    [EnumMember]
    Qumas, // NOSONAR
    [EnumMember]
    Mastercontrol,
    [EnumMember]
    Livelink,
    [EnumMember]
    OptimalSystems,
    [EnumMember]
    Veeva,
    [EnumMember]
    Ennov,
    [EnumMember]
    CARA,
    [EnumMember]
    CARA5,
    [EnumMember]
    Sharepoint365,
    [EnumMember]
    GLAMS,
    [EnumMember]
    Intelex,
    [EnumMember]
    PhlexDMS
}

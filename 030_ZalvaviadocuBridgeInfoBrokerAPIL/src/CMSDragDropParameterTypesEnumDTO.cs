/*
 * Keys of CMSDragDropInfoDTO.Parameters: folder and collection flags, file paths and source
 * directory, and the document, section, item, revision or location identifiers of the various
 * source systems. The dictionary values are untyped objects, so each reader must know the type
 * stored under its key. Members are serialized by name, so renaming one changes the wire format.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.InfoBroker.API.Legacy.v3
{
    [DataContract(Name = "CMSDragDropParameterTypes")]
    public enum CMSDragDropParameterTypesEnumDTO
    {
        [EnumMember]
        IsFolder,

        [EnumMember]
        IsCollection,

        [EnumMember]
        MastercontrolDocumentID,

        [EnumMember]
        SharePointDocumentURL,

        [EnumMember]
        WindowsFilepath,

        [EnumMember]
        SourceDirectory,

        [EnumMember]
        OptimalSystemsObjectID,

        [EnumMember]
        VeevaDocumentID,

        [EnumMember]
        VeevaSectionID,

        [EnumMember]
        VeevaEDLItemID,

        [EnumMember]
        EnnovDocumentID,

        [EnumMember]
        Cara5DocumentID,

        [EnumMember]
        Cara5DocumentIdCalcLatest,

        [EnumMember]
        GLAMSPartNumber,

        [EnumMember]
        IntelexShortcutID,

        [EnumMember]
        IntelexDocumentID,

        [EnumMember]
        IntelexRevisionID,

        [EnumMember]
        PhlexDMSItemId,

        [EnumMember]
        PhlexDMSItemType,

        [EnumMember]
        PoolManagerLocationId,

        [EnumMember]
        PoolManagerRelativePath
    }
}

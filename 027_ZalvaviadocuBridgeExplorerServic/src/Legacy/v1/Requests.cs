using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using NJsonSchema.Converters;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class SearchRequestDTO
    {
        public string CriteriaString { get; set; }
        public Dictionary<string, object> Parameters { get; set; }
    }

    /// <summary>
    /// The document, version and info object to create; a null part means the existing one is
    /// used (e.g. a new version of a document).
    /// </summary>
    public class DVOUnitDTO
    {
        public DocumentDTO Document { get; set; }
        public VersionDTO Version { get; set; }
        public InfoObjectDTO InfoObject { get; set; }
    }

    public class ExecuteProcedureDTO
    {
        public string[] ObjectIds { get; set; }
        public string ProcedureName { get; set; }
        public Dictionary<string, object> ExecutionParameters { get; set; }
    }

    /// <summary>
    /// The actions are applied in order to every object in Ids.
    /// </summary>
    public class PropertyUpdateDTO
    {
        public string[] Ids { get; set; }
        public PropertyUpdateActionDTO[] Actions { get; set; }
    }

    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [KnownType(typeof(SetAttributeActionDTO))]
    [KnownType(typeof(ChangeAttributeActionDTO))]
    [KnownType(typeof(ClearPermissionActionDTO))]
    [KnownType(typeof(SetPermissionActionDTO))]
    [JsonInheritance("SetAttributeActionDTO", typeof(SetAttributeActionDTO))]
    [JsonInheritance("ChangeAttributeActionDTO", typeof(ChangeAttributeActionDTO))]
    [JsonInheritance("ClearPermissionActionDTO", typeof(ClearPermissionActionDTO))]
    [JsonInheritance("SetPermissionActionDTO", typeof(SetPermissionActionDTO))]
    public abstract class PropertyUpdateActionDTO
    {
    }

    /// <summary>
    /// Replaces the values of the attribute.
    /// </summary>
    public class SetAttributeActionDTO : PropertyUpdateActionDTO
    {
        public string Key { get; set; }
        public object[] Value { get; set; }
    }

    /// <summary>
    /// Adds and removes single values of a multi-value attribute; either list may be null.
    /// </summary>
    public class ChangeAttributeActionDTO : PropertyUpdateActionDTO
    {
        public string Key { get; set; }
        public object[] AddValue { get; set; }
        public object[] RemoveValue { get; set; }
    }

    /// <summary>
    /// Removes all permissions of the object.
    /// </summary>
    public class ClearPermissionActionDTO : PropertyUpdateActionDTO
    {
    }

    public class SetPermissionActionDTO : PropertyUpdateActionDTO
    {
        public SubjectType SubjectType { get; set; }
        public int SubjectId { get; set; }
        public Zalvavia.docuBridge.Permissions Value { get; set; }
    }

    public class ColumnLayoutBaseDto
    {
    }

    public class ColumnLayoutDto
    {
    }

    public class ColumnLayoutCollectionDto
    {
    }

    public class ColumnLayoutConfigurationDto
    {
    }
}

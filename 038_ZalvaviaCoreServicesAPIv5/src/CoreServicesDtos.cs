/*
 * Data shapes that the core services client sends and parses. Properties are PascalCase here and
 * go over the wire camel-cased through the client's settings, and the EnumMember values are the
 * names its converter writes in bodies and query strings. The classes from UserDto onward declare
 * no properties, so parsing an answer into one keeps none of its fields, and sending one writes an
 * empty JSON object.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zalvavia.CoreServices.API.v5
{
    /// <summary>
    /// A user with the groups, roles, function keys and attributes the user holds.
    /// </summary>
    public class UserInfoDto
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Department { get; set; }

        public string Email { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// A plain bool, so an answer that omits this field leaves it false rather than unknown.
        /// </summary>
        public bool Deleted { get; set; }

        public bool Locked { get; set; }

        /// <summary>
        /// Stays null, not empty, when the answer omits the field; an empty JSON array gives an
        /// empty collection.
        /// </summary>
        public ICollection<UsmSubjectIdDto> Groups { get; set; }

        public ICollection<UsmSubjectIdDto> Roles { get; set; }

        public ICollection<UsmFunctionKeyDto> FunctionKeys { get; set; }

        public ICollection<UsmAttributeValueDto> Attributes { get; set; }
    }

    /// <summary>
    /// Id and name of a user, group or role.
    /// </summary>
    public class UsmSubjectIdDto
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    public class UsmFunctionKeyDto
    {
        public string ModuleCode { get; set; }

        public string FunctionCode { get; set; }
    }

    /// <summary>
    /// A module's custom attribute value on a user or group.
    /// </summary>
    public class UsmAttributeValueDto
    {
        public string ModuleCode { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class GroupDto
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool Deleted { get; set; }

        public ICollection<UsmAttributeValueDto> Attributes { get; set; }
    }

    public class ModuleDto
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }

    public class UserUiSettingsDto
    {
        public string RegionalFormat { get; set; }

        public string ThemeName { get; set; }

        public string UiLanguage { get; set; }
    }

    /// <summary>
    /// Sent as the mode query value, exact or wildcard; a null mode leaves the parameter out.
    /// </summary>
    public enum UsmSearchModeDto
    {
        [EnumMember(Value = "exact")]
        Exact = 0,
        [EnumMember(Value = "wildcard")]
        Wildcard = 1,
    }

    public enum UsmEventOperationDto
    {
        [EnumMember(Value = "create")]
        Create = 0,
        [EnumMember(Value = "update")]
        Update = 1,
        [EnumMember(Value = "delete")]
        Delete = 2,
    }

    /// <summary>
    /// Used as the severity filter of EventLog_GetAllAsync and sent as information, warning or
    /// error.
    /// </summary>
    public enum EventSeverityDto
    {
        [EnumMember(Value = "information")]
        Information = 0,
        [EnumMember(Value = "warning")]
        Warning = 1,
        [EnumMember(Value = "error")]
        Error = 2,
    }

    public class UserDto { }

    public class UserUpdateDto { }

    public class RoleDto { }

    public class RoleUpdateDto { }

    public class GroupUpdateDto { }

    public class UsmAuditTrailReportDto { }

    public class SendMailDto { }

    public class EventLogWrapperDto { }

    public class EventLogCreateDto { }

    public class EventLogAckDto { }

    public class SubscriptionDto { }

    public class SubscriptionUpdateDto { }

    public class LicenseLevelUsageDto { }

    public class SessionDto { }

    public class PagedEstablishedSessionsDto { }

    public class PagedRejectedSessionsDto { }

    public class FunctionDto { }

    public class UsmAttributeDto2 { }

    public class KeyValuePairOfStringAndString { }

    public class CultureInfoDto { }
}

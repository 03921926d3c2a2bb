/*
 * Wire types for the submission repository client: two enums whose EnumMember values are the
 * lower-case names that an attribute-aware serializer writes instead of the member names, and a
 * class with no members.
 */
using System.Runtime.Serialization;

namespace Zalvavia.SubmissionRepository.API.Client.v3
{
    /// <summary>
    /// Outcome of the last action of one type on a sequence.
    /// </summary>
    public enum ActionStateDto
    {
        [EnumMember(Value = "none")]
        None = 0,
        [EnumMember(Value = "running")]
        Running = 1,
        [EnumMember(Value = "succeeded")]
        Succeeded = 2,
        [EnumMember(Value = "warning")]
        Warning = 3,
        [EnumMember(Value = "failed")]
        Failed = 4,
    }

    /// <summary>
    /// Kind of an action result's value; numbering starts at zero, so an unset field of this type
    /// reads as String.
    /// </summary>
    public enum ActionResultValueTypeDto
    {
        [EnumMember(Value = "string")]
        String = 0,
        [EnumMember(Value = "number")]
        Number = 1,
        [EnumMember(Value = "boolean")]
        Boolean = 2,
        [EnumMember(Value = "dateTime")]
        DateTime = 3,
    }

    public class AutomatorJobParameterMappingDto
    {
    }
}

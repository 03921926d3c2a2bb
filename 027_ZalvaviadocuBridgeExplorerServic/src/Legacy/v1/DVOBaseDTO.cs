using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using NJsonSchema.Converters;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    /// <summary>
    /// Base of every archive object (document, version, info object). Serialized with a
    /// "discriminator" property naming the subtype, so a list of base DTOs round-trips as the
    /// concrete types.
    /// </summary>
    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [KnownType(typeof(DocumentDTO))]
    [KnownType(typeof(VersionDTO))]
    [KnownType(typeof(InfoObjectDTO))]
    [KnownType(typeof(SimpleObjectDTO))]
    [KnownType(typeof(FolderDTO))]
    [KnownType(typeof(SearchDTO))]
    [JsonInheritance("DocumentDTO", typeof(DocumentDTO))]
    [JsonInheritance("VersionDTO", typeof(VersionDTO))]
    [JsonInheritance("InfoObjectDTO", typeof(InfoObjectDTO))]
    [JsonInheritance("SimpleObjectDTO", typeof(SimpleObjectDTO))]
    [JsonInheritance("FolderDTO", typeof(FolderDTO))]
    [JsonInheritance("SearchDTO", typeof(SearchDTO))]
    public class DVOBaseDTO
    {
        public string Id { get; set; }
        public int CreatedBy { get; set; }
        public DateTime CreateDate { get; set; }
        public int? UpdatedBy { get; set; }
        public DateTime? UpdateDate { get; set; }
        public int? LockedBy { get; set; }
        public DateTime? LockDate { get; set; }
        public bool IsLocked { get; set; }
        public bool IsVisible { get; set; }
        public List<AttributeDTO> Attributes { get; set; }
        public IEnumerable<PermissionDTO> Permissions { get; set; }
        public IEnumerable<string> AccessControlListIds { get; set; }
    }

    public class DocumentDTO : DVOBaseDTO
    {
        public string Description { get; set; }
        public string TypeKey { get; set; }
        public string CurrentVersionId { get; set; }
        public int Owner { get; set; }
        public List<VersionDTO> Versions { get; set; }
    }

    public class VersionDTO : DVOBaseDTO
    {
        public string DocumentId { get; set; }
        public string VersionNo { get; set; }
        public string CurrentObjectId { get; set; }
        public List<InfoObjectDTO> InfoObjects { get; set; }
    }

    public class InfoObjectDTO : DVOBaseDTO
    {
        public string VersionId { get; set; }
    }

    /// <summary>
    /// An object with one content file; RefFile names it in the content store.
    /// </summary>
    public class SimpleObjectDTO : InfoObjectDTO
    {
        public string RefFile { get; set; }
        public string MD5 { get; set; }
        public string FormatVersion { get; set; }
        public int Pages { get; set; }
        public int? CheckedOutBy { get; set; }
        public DateTime? CheckedOutDate { get; set; }
        public long? Size { get; set; }
        public bool? Protected { get; set; }
        public bool? FastWebview { get; set; }
    }

    /// <summary>
    /// A submission folder (sequence); ContainerId is the container the submission service edits,
    /// Generation its state number there.
    /// </summary>
    public class FolderDTO : InfoObjectDTO
    {
        public string ContainerId { get; set; }
        public string Format { get; set; }
        public int Generation { get; set; }
        public int Type { get; set; }
        public bool IsImported { get; set; }
        public bool ExcludeFromSequencing { get; set; }
        public bool UseNodeExtensions { get; set; }
        public bool IsPlan { get; set; }
    }

    /// <summary>
    /// A stored search; Criteria holds the criteria string (see SearchCriteria).
    /// </summary>
    public class SearchDTO : InfoObjectDTO
    {
        public int Type { get; set; }
        public string Criteria { get; set; }
    }

    public static class DVOExtensions
    {
        /// <summary>
        /// The info objects of all versions of the document, in version order; empty when none are
        /// loaded.
        /// </summary>
        public static IEnumerable<InfoObjectDTO> InfoObjects(this DocumentDTO document)
        {
            return (document.Versions ?? Enumerable.Empty<VersionDTO>())
                .SelectMany(v => v.InfoObjects ?? Enumerable.Empty<InfoObjectDTO>());
        }

        /// <summary>
        /// The first value of the attribute with the given key, or null when there is no such
        /// attribute or it has no value.
        /// </summary>
        public static object ValueOf(this IEnumerable<AttributeDTO> attributes, string key)
        {
            var attribute = attributes?.FirstOrDefault(a => a.Key == key);
            return attribute?.Value?.FirstOrDefault();
        }
    }
}

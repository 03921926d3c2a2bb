/*
 * Holds one annotation on a page of a node: id, generation, lock, owner, timestamps, container and
 * object ids, a float rectangle, color and privacy. The converter gets "discriminator" as its
 * property name, and the JsonInheritance attributes map each name to HyperlinkDTO, NoteDTO or
 * ColormarkerDTO.
 */
using System;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    using Newtonsoft.Json;

    [JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
    [KnownType(typeof(HyperlinkDTO))]
    [KnownType(typeof(NoteDTO))]
    [KnownType(typeof(ColormarkerDTO))]
    [JsonInheritance("HyperlinkDTO", typeof(HyperlinkDTO))]
    [JsonInheritance("NoteDTO", typeof(NoteDTO))]
    [JsonInheritance("ColormarkerDTO", typeof(ColormarkerDTO))]
    [Serializable()]
    public class AnnotationDTO
    {
        public string Id { get; set; }

        public int Generation { get; set; }

        public bool IsLocked { get; set; }

        public int Owner { get; set; }

        public DateTime CreateDate { get; set; }

        /// <summary>
        /// Nullable like UpdatedBy, while CreateDate always holds a value.
        /// </summary>
        public DateTime? UpdateDate { get; set; }

        public int? UpdatedBy { get; set; }

        public string ContainerId { get; set; }

        public string NodeId { get; set; }

        public string ObjectId { get; set; }

        public int Page { get; set; }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public int Color { get; set; }

        public bool IsPrivate { get; set; }
    }
}

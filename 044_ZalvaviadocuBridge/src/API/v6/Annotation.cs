/*
 * Defines the v6 annotation shapes exchanged as JSON: a readable annotation hierarchy, input
 * payloads for create, update and bulk calls, and search criteria with result rows. AnnotationDto
 * is abstract and is serialized polymorphically through a discriminator property, so each payload
 * is read back as one of its three subclasses. The input types build on AnnotationDataDto. Create
 * data adds a Type, update data adds page, size and target options, and the bulk types wrap these
 * with arrays of Ids or of create entries.
 */
using System;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.API.v6
{
	/// <summary>
	/// Every value-type field here is Nullable, so a request body that omits a field deserializes
	/// it as null rather than as false or 0.
	/// </summary>
	public class AnnotationDataDto
	{
		public Nullable<bool> IsLocked { get; set; }

		public string NodeId { get; set; }

		public string ObjectId { get; set; }

		public Nullable<int> Page { get; set; }

		public Nullable<float> Left { get; set; }

		public Nullable<float> Top { get; set; }

		public Nullable<float> Width { get; set; }

		public Nullable<float> Height { get; set; }

		public Nullable<int> Color { get; set; }

		public Nullable<bool> IsPrivate { get; set; }

		public string TargetNodeId { get; set; }

		public string TargetObjectId { get; set; }

		public Nullable<int> TargetPage { get; set; }

		public string Subject { get; set; }

		public string Text { get; set; }

		public string FontName { get; set; }

		public Nullable<int> FontSize { get; set; }

		public Nullable<bool> IsFontBold { get; set; }

		public Nullable<bool> IsFontItalic { get; set; }

		public Nullable<bool> RightAlign { get; set; }

		public Nullable<bool> IsInternal { get; set; }

		public Nullable<bool> HasFrame { get; set; }

		public Nullable<bool> IsSourceProvisional { get; set; }

		public Nullable<bool> IsTargetProvisional { get; set; }

		public Nullable<bool> TintText { get; set; }

		public string Destination { get; set; }

		public string ParentId { get; set; }

		public Nullable<NoteStateDto> NoteState { get; set; }
	}

	/// <summary>
	/// The converter reads and writes a "discriminator" property whose value is one of the names in
	/// the JsonInheritance attributes. For example, "NoteDto" yields a NoteDto. Since the class is
	/// abstract, a payload without a known discriminator cannot be turned into an instance. The
	/// KnownType attributes list the same three subclasses for DataContract serialization.
	/// </summary>
	[Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
	[KnownType(typeof(ColormarkerDto))]
	[KnownType(typeof(HyperlinkDto))]
	[KnownType(typeof(NoteDto))]
	[JsonInheritance("ColormarkerDto", typeof(ColormarkerDto))]
	[JsonInheritance("HyperlinkDto", typeof(HyperlinkDto))]
	[JsonInheritance("NoteDto", typeof(NoteDto))]
	public abstract class AnnotationDto
	{
		public AnnotationTypeDto Type { get; set; }

		public string Id { get; set; }

		public int Owner { get; set; }

		public string NodeId { get; set; }

		public string ObjectId { get; set; }

		public int Page { get; set; }

		public int SourcePageOffset { get; set; }

		public float Left { get; set; }

		public float Top { get; set; }

		public float Width { get; set; }

		public float Height { get; set; }

		public int Color { get; set; }

		public bool IsPrivate { get; set; }

		public string OwnerName { get; set; }

		public string UpdatedByName { get; set; }

		public string Sequence { get; set; }

		public DateTime CreateDate { get; set; }

		public DateTime? UpdateDate { get; set; }

		public bool CanEdit { get; set; }

		public string SourceTitle { get; set; }

		public bool IsSourceProvisional { get; set; }

		public bool IsLocked { get; set; }

		public int AbsolutePage { get; set; }

	}

	public class AnnotationSearchCriteriaDto
	{
		public bool SearchColormarker { get; set; }

		public bool SearchHyperlinks { get; set; }

		public bool SearchNotes { get; set; }

		public string ContainsText { get; set; }

		public string StartNodeId { get; set; }

		public Nullable<Int32> Color { get; set; }

		public Boolean TargetProvisional { get; set; }

		public Boolean TargetInvalid { get; set; }

		public Boolean SourceProvisional { get; set; }

		public string SourceNodeId { get; set; }

		public int? SourcePageFrom { get; set; }

		public int? SourcePageTo { get; set; }

		public string TargetNodeId { get; set; }

		public int? TargetPageFrom { get; set; }

		public int? TargetPageTo { get; set; }

		/// <summary>
		/// The initializer makes a payload that leaves IncludePublic out keep the value true,
		/// unlike the other bool flags, which default to false.
		/// </summary>
		public bool IncludePublic { get; set; } = true;

		public bool? ManuallyCreatedOnly { get; set; }

		public int? Owner { get; set; }

		public NoteStateDto? NoteState { get; set; }

		public string[] Ids { get; set; }
	}

	/// <summary>
	/// AnnotationCount is a separate field from Rows, so it is not derived from the array's length
	/// here.
	/// </summary>
	public class AnnotationSearchResultDto : SearchResultBaseDto
	{
		public int AnnotationCount { get; set; }

		public AnnotationSearchResultRowDto[] Rows { get; set; }
	}

	public class AnnotationSearchResultRowDto : SearchResultRowBaseDto
	{
		public string Id { get; set; }

		public AnnotationTypeDto Type { get; set; }

		public string NodeId { get; set; }

		public int Page { get; set; }

		public Boolean IsSourceProvisional { get; set; }

		public Int32 Color { get; set; }

		public Boolean IsPrivate { get; set; }

		public Boolean IsLocked { get; set; }
	}

	/// <summary>
	/// Extends the input fields with page values in two forms, relative and absolute, for both
	/// source and target, plus flags for sizing, clearing the target and reconciling. The base
	/// class's Page and TargetPage are inherited as well.
	/// </summary>
	public class AnnotationUpdateDataDto : AnnotationDataDto
	{
		public Nullable<int> PageRelative { get; set; }

		public Nullable<int> PageAbsolute { get; set; }

		public bool IsSizeRelative { get; set; }

		public Nullable<int> TargetPageRelative { get; set; }

		public Nullable<int> TargetPageAbsolute { get; set; }

		public bool DoClearTarget { get; set; }

		public bool Reconcile { get; set; }
	}

	/// <summary>
	/// Create data carries its own Type, because AnnotationDataDto itself has none.
	/// </summary>
	public class AnnotationCreateDataDto : AnnotationDataDto
	{
		public AnnotationTypeDto Type { get; set; }
	}

	/// <summary>
	/// Pairs one set of update values, with every inherited field, with an array of Ids.
	/// </summary>
	public class BulkAnnotationUpdateDataDto : AnnotationUpdateDataDto
	{
		public string[] Ids { get; set; }
	}

	public class BulkDeleteAnnotationDto
	{
		public string[] Ids { get; set; }
	}

	/// <summary>
	/// Each entry in Annotations carries its own Type, so one bulk request can mix annotation
	/// kinds.
	/// </summary>
	public class BulkCreateAnnotationDto
	{
		public AnnotationCreateDataDto[] Annotations { get; set; }
	}
}

/*
 * Legacy view wrappers around annotations. ViewAnnotationDTO is abstract and carries page,
 * generation and state data. Each of its three subclasses wraps its own annotation DTO, and a
 * discriminator property selects the subclass on deserialization. HyperlinkTargetDTO separately
 * describes a hyperlink target by container, node, generation, object, title and page range.
 */
using System.Runtime.Serialization;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
	/// <summary>
	/// The "discriminator" property holds the name given in a JsonInheritance attribute. For
	/// example, "ViewNoteDTO" selects ViewNoteDTO; the KnownType attributes list the same three
	/// types for DataContract serialization.
	/// </summary>
	[Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
	[KnownType(typeof(ViewHyperlinkDTO))]
	[KnownType(typeof(ViewNoteDTO))]
	[KnownType(typeof(ViewColormarkerDTO))]
	[JsonInheritance("ViewHyperlinkDTO", typeof(ViewHyperlinkDTO))]
	[JsonInheritance("ViewNoteDTO", typeof(ViewNoteDTO))]
	[JsonInheritance("ViewColormarkerDTO", typeof(ViewColormarkerDTO))]
	public abstract class ViewAnnotationDTO
	{
		public string Key { get; set; }

		public int AbsolutePage { get; set; }

		/// <summary>
		/// CurrentNodeGen is nullable, so a view annotation may carry no current generation.
		/// </summary>
		public int? CurrentNodeGen { get; set; }

		public string CurrentObjectId { get; set; }

		/// <summary>
		/// StringEnumConverter writes State as its enum member name rather than its numeric value,
		/// and reads it back the same way.
		/// </summary>
		[Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public AnnotationState State { get; set; }

		public int PageOffset { get; set; }

		public string SourceTitle { get; set; }

		public string DefPage { get; set; }
	}

	/// <summary>
	/// Besides the wrapped HyperlinkDTO, this flattens target details into its own fields: absolute
	/// page, text, current target object and generation, title and page offset.
	/// </summary>
	public class ViewHyperlinkDTO : ViewAnnotationDTO
	{
		public HyperlinkDTO Hyperlink { get; set; }

		public int AbsoluteTargetPage { get; set; }

		public string Text { get; set; }

		public string CurrentTargetObjectId { get; set; }

		public int? CurrentTargetNodeGen { get; set; }

		public string TargetTitle { get; set; }

		public int TargetPageOffset { get; set; }

		public NodeDescriptionDTO SuggestedTarget { get; set; }
	}

	public class ViewColormarkerDTO : ViewAnnotationDTO
	{
		public ColormarkerDTO Colormarker { get; set; }
	}

	public class ViewNoteDTO : ViewAnnotationDTO
	{
		public NoteDTO Note { get; set; }
	}

	public class HyperlinkTargetDTO
	{
		public string TargetContainerId { get; set; }

		public string TargetNodeId { get; set; }

		public int TargetNodeGeneration { get; set; }

		public string TargetObjectId { get; set; }

		public string TargetTitle { get; set; }

		public int TargetNodeAbsolutePage { get; set; }

		public string TargetRefFile { get; set; }

		public int TargetNodeFirstPage { get; set; }

		public int TargetNodeLastPage { get; set; }
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
	/// <summary>
	/// Definition of a Ectd viewable item.
	/// </summary>
	[Newtonsoft.Json.JsonConverter(typeof(JsonInheritanceConverter), "discriminator")]
	[KnownType(typeof(ViewNodeDTO))]
	[KnownType(typeof(ViewPartDTO))]
	[KnownType(typeof(ViewBookmarkDTO))]
	[JsonInheritance("ViewNodeDTO", typeof(ViewNodeDTO))]
	[JsonInheritance("ViewPartDTO", typeof(ViewPartDTO))]
	[JsonInheritance("ViewBookmarkDTO", typeof(ViewBookmarkDTO))]
	public class ViewItemDTO
	{
		/// <summary>
		/// The id of this item.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// The id of the parent part of this item.
		/// </summary>
		public string ParentId { get; set; }

		/// <summary>
		/// True if the part has sub items.
		/// </summary>
		public bool HasSubItems { get; set; }

		/// <summary>
		/// The lock.
		/// </summary>
		public LockDTO Lock { get; set; }

		/// <summary>
		/// IsUpdated and IsTracked are plain flags with no behaviour attached in this type.
		/// </summary>
		public bool IsUpdated { get; set; }

		public bool IsTracked { get; set; }

		/// <summary>
		/// The zero-based index of this item in its parent part.
		/// </summary>
		public int Index { get; set; }
	}

	/// <summary>
	/// Definition of a ECTD node viewable item.
	/// </summary>
	public class ViewNodeDTO : ViewItemDTO
	{
		public ViewNodeDTO()
		{
		}

		public ViewNodeDTO(NodeDTO node)
		{
			Node = node;
		}

		public string ObjectId { get; set; }

		public int Pages { get; set; }

		public string ReferencedFile { get; set; }

		public bool ObjectIsReused { get; set; }

		/// <summary>
		/// Computed and read-only: true only when both ObjectId and ReferencedFile are non-empty,
		/// so a null or empty value in either gives false.
		/// </summary>
		public bool HasContent
		{
			get
			{
				return !String.IsNullOrEmpty(ObjectId) && !String.IsNullOrEmpty(ReferencedFile);
			}
		}

		/// <summary>
		/// The ectd node.
		/// </summary>
		public NodeDTO Node { get; set; }

		/// <summary>
		/// The eCode.
		/// </summary>
		public ECodeDTO Code { get; set; }

		/// <summary>
		/// The stats on this view item.
		/// </summary>
		public ItemStatsDTO Stats { get; set; }

		/// <summary>
		/// True if children needs to be replaced.
		/// </summary>
		public bool ForceReplace { get; set; }

		/// <summary>
		/// The depth of the deepest node.
		/// </summary>
		public int Depth { get; set; }

		/// <summary>
		/// Overrides the node content option.
		/// </summary>
		public NodeContentOption ContentOptionOverride { get; set; }

		/// <summary>
		/// Ids of nodes that references this node's object.
		/// </summary>
		public string[] ReferencedBy { get; set; }

		/// <summary>
		/// Ids of nodes this node can reference for referenced nodes.
		/// </summary>
		public string[] ReferableNodes { get; set; }

		/// <summary>
		/// If the node is deleted, this is the generation it is deleted in.
		/// </summary>
		public int? DeletedInGeneration { get; set; }

		/// <summary>
		/// Requires Node to be set, since a null Node throws here. A StructureNo of "2.3" and a
		/// Description of "Intro" give "2.3 Intro". With no description the trailing space remains,
		/// and with neither the result is an empty string.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if (!String.IsNullOrEmpty(Node.StructureNo))
			{
				sb.Append(Node.StructureNo);
				sb.Append(" ");
			}

			if (!String.IsNullOrEmpty(Node.Description))
			{
				sb.Append(Node.Description);
			}

			return sb.ToString();
		}
	}

	public class HistoryNodeDTO
	{
		public NodeDTO Node { get; set; }

		public NodeComparisonResults ElectronicComparisonResults { get; set; }

		public NodeComparisonResults PaperComparisonResults { get; set; }

		public EctdOperation Operation { get; set; }

		public HistoryRelatedNodeDTO[] RelatedNodes { get; set; }

		public bool IsBranched { get; set; }

		/// <summary>
		/// Merged means that the node was added in a different generation than the base revision
		/// and got approved in one of its subsequent änderung's generations.
		/// </summary>
		public bool IsMerged { get; set; }
	}

	public class HistoryRelatedNodeDTO
	{
		public NodeDTO Node { get; set; }

		public string VersionNo { get; set; }
	}

	/// <summary>
	/// Ectd part viewable item.
	/// </summary>
	public class ViewPartDTO : ViewItemDTO
	{
		/// <summary>
		/// Parameterless constructor used by deserialization.
		/// </summary>
		public ViewPartDTO()
		{
		}

		public ViewPartDTO(PartDTO part)
		{
			_Part = part;
		}

		/// <summary>
		/// The backing field adds no logic, so it behaves like an auto-property.
		/// </summary>
		private PartDTO _Part;
		public PartDTO Part { get { return _Part; } set { _Part = value; } }

		public ItemStatsDTO Stats { get; set; }

		public bool IsInitial { get; set; }
	}

	public class VolumeDTO
	{
		public string Id { get; set; }

		public string NodeId { get; set; }

		public int PageFrom { get; set; }

		public string Text { get; set; }

		public bool IsLocked { get; set; }

		public bool IsAnchor { get; set; }

		/// <summary>
		/// The path of node ids is exposed as a lazy sequence; a consumer may enumerate it more
		/// than once.
		/// </summary>
		public IEnumerable<string> NodeIdPath { get; set; }

		public int No { get; set; }

		public VolumeStatsDTO Stats { get; set; }
	}
}

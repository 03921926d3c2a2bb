/*
 * Declares the enumerations shared by the docuBridge, publisher and compiler areas. Most are plain
 * enums numbered by declaration order from zero unless a member is given a value. The [Flags]
 * enums give each member a single bit, so members combine with bitwise OR and are tested with AND,
 * and some members are ready-made combinations.
 */
using System;
using System.Collections.Generic;

namespace Zalvavia.docuBridge
{
	#region Enumerations

	#region docuBridge

	/// <summary>
	/// Members take 0 to 4 in declaration order, and inserting one in the middle shifts every later
	/// number; this matters wherever the int value is stored or compared.
	/// </summary>
	public enum OperationMode : int
	{
		Item,
		Branch,
		SubItems,
		Synchronous,
		AllowPartialExecution
	}
	public enum AutoUpdateVersionMode : int
	{
		Disabled,
		Enabled,
		EnabledFlagOnly
	}
	public enum ObjectUsageMode : int
	{
		None,
		Id,
		Md5
	}
	public enum DuplicateContentMode : int
	{
		None,
		WarnWhenAny,
		ErrorWhenAny,
		WarnWhenPermitted,
		ErrorWhenPermitted
	}
	public enum ItemType : int
	{
		None,
		Document,
		Version,
		Search,
		Submission,
		SubmissionTemplate,
		SimpleObject
	}
	public enum AttributeCategory : int
	{
		System,
		Custom,
		Internal,
		Extended
	}
	public enum AttributeLevel : int
	{
		Other,
		Document,
		Version,
		Object,
		Node,
		/// <summary>
		/// Activity jumps to 9, so 5 to 8 name no member and Enum.IsDefined rejects those ints
		/// after a cast.
		/// </summary>
		Activity = 9
	}
	public enum AttributePermission : int
	{
		None,
		View,
		Edit
	}
	public enum AttributeValueType : int
	{
		String,
		Long,
		Date,
		DateTime,
		Memo,
		Bool,
		Object,
		Uri
	}
	public enum HyperlinkHandlingMode : int
	{
		None,
		Include,
		UsePdf
	}
	public enum BookmarkHandlingMode : int
	{
		None,
		Include,
		UsePdf
	}
	public enum AnnotationType : int
	{
		Hyperlink,
		Note,
		Colormarker
	}
	/// <summary>
	/// Each bit equals 1 shifted left by the matching AnnotationType value: Hyperlink 0 gives 0x1,
	/// Note 1 gives 0x2 and Colormarker 2 gives 0x4; All, 0x7, is the three together.
	/// </summary>
	[Flags]
	public enum AnnotationTypeSelection : int
	{
		None = 0x0,
		Hyperlink = 0x1,
		Note = 0x2,
		Colormarker = 0x4,
		All = 0x7
	}
	public enum VersionSetTo : int
	{
		Next,
		NextMinor,
		NextMajor
	}
	public enum AttributeValueSource : int
	{
		None,
		Database,
		List
	}
	public enum ColumnsLayoutPane : int
	{
		/// <summary>
		/// The numbers are written out, so reordering the members keeps each pane's value.
		/// </summary>
		Explorer = 0,
		Sequences = 1,
		ContentCatalog = 2,
		Planning = 3,
		FindNodes = 4,
		FindBookmarks = 5,
		FindAnnotations = 6,
		FindHyperlinks = 7,
		RelatedSequences = 8,
		RelatedSequencesAdminInfo = 9,
		Compiler = 10,
		Scm = 11,
		VersionUpdate = 12,
	}

	/// <summary>
	/// Each right is its own bit from 0x1 to 0x2000, a set of rights is an OR of them, and a right
	/// is held when (rights &amp; right) != 0; there is no All member.
	/// </summary>
	[Flags]
	public enum PartUserRights : int
	{
		None = 0,
		Print = 1,
		Publish = 2,
		EditHyperlinks = 4,
		EditNotes = 8,
		EditColormarker = 0x10,
		EditSubmission = 0x20,
		EditSubmissionTemplate = 0x40,
		ModifyForeignHyperlinks = 0x80,
		ModifyForeignNotes = 0x100,
		ModifyForeignColormarker = 0x200,
		ViewAuditTrail = 0x400,
		Administrate = 0x800,
		View = 0x1000,
		ViewContentWithoutPermission = 0x2000
	}

	public enum AutoAssignOperation : int
	{
		None,
		Auto,
		New,
		Replace
	}

	public enum AutoAssignOperationResult : int
	{
		None,
		New,
		Replaced,
		Exists,
		Ambiguous,
		NotFound
	}
	#endregion

	#region Publisher
	public enum PermissionSubjectType : int
	{
		World,
		User,
		Group,
		Role
	}
	[Flags]
	public enum Permissions : int
	{
		None = 0x0,
		View = 0x1,
		EditAttributes = 0x2,
		SetCurrentVersion = 0x4,
		CreateNewVersion = 0x8,
		ChangeVersionNo = 0x10,
		CreateNewRendition = 0x20,
		Approve = 0x40,
		Release = 0x80,
		Lock = 0x100,
		ChangeDocumentType = 0x200,
		ChangeOwner = 0x400,
		SetPermission = 0x800,
		Delete = 0x1000,
		SetAnnotation = 0x2000,
		SetHyperlink = 0x4000,
		EditContent = 0x8000,
		CheckOut = 0x10000,
		ProcessAnnotation = 0x20000,
		Process = 0x40000,
		ProcessHyperlink = 0x80000,
		/// <summary>
		/// All is 0x7FFFFFFF, every bit except the sign bit, so it covers each flag above and any
		/// later flag below bit 31.
		/// </summary>
		All = 0x7FFFFFFF,

		/// <summary>
		/// GroupEdit works out to 0x19028 (0x8|0x20|0x1000|0x8000|0x10000), while View, Approve and
		/// Release belong to none of the three groups.
		/// </summary>
		GroupEdit = CreateNewVersion | CreateNewRendition | Delete | EditContent | CheckOut,
		/// <summary>
		/// GroupProperties is 0xF16 and GroupProcess is 0xE6000, and the three groups share no bit.
		/// </summary>
		GroupProperties = EditAttributes | SetCurrentVersion | ChangeVersionNo | Lock | ChangeDocumentType | ChangeOwner | SetPermission,
		GroupProcess = SetAnnotation | SetHyperlink | ProcessAnnotation | Process | ProcessHyperlink
	}

	[Flags]
	public enum SimpleObjectFileProperties : int
	{
		None = 0x0,
		Md5 = 0x1,
		Pages = 0x2,
		Size = 0x4,
		Protected = 0x8,
		FormatVersion = 0x10,
		FastWebview = 0x20,
		/// <summary>
		/// All is 0x3F, the six property bits together.
		/// </summary>
		All = Md5 | Pages | Size | Protected | FormatVersion | FastWebview
	}
	#endregion

	#region Compiler
	/// <summary>
	/// None is 0 by position, and All has the same value as View, 1.
	/// </summary>
	[Flags]
	public enum NodePermission : int
	{
		None,
		View = 1,
		All = View
	}

	[Flags]
	public enum NodeOutputMedia : int
	{
		None,
		Electronic = 0x1,
		Paper = 0x2,
		/// <summary>
		/// Both is 0x3, Electronic and Paper combined.
		/// </summary>
		Both = Electronic | Paper
	}

	public enum NodeRelation : int
	{
		Child = 0,
		Before = 1,
		After = 2
	}

	public enum PublishFileReuseMode : int
	{
		NoReuse,
		ByNode
	}

	public enum NodeReviewMode : int
	{
		OnePublic,
		ManyPrivate
	}

	public enum NodeContentOption : int
	{
		Default,
		Optional,
		Mandatory,
		NotAllowed
	}
	#endregion
	#endregion
}

/*
 * Legacy view descriptions. ViewDTO identifies a view of a container generation, with its current,
 * compare and default sequences and the user's rights. ViewDataDTO and ViewDescriptorDTO carry
 * sequences, comparison sequences, statistics type and delta options. ContainerPartsDTO lists a
 * container's parts together with its versions.
 */
using System;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
	public class ViewDTO
	{
		public int ViewId { get; set; }

		public string ContainerId { get; set; }

		public int Generation { get; set; }

		public string PartId { get; set; }

		public int[] Sequence { get; set; }

		public PartUserRights UserRights { get; set; }

		public int[] CompareSequence { get; set; }

		public string Title { get; set; }

		public int[] DefaultSequence { get; set; }

		public int[] DefaultCompareSequence { get; set; }

		public bool IsRestricted { get; set; }
	}

	/// <summary>
	/// Among the four types here, only ViewDataDTO carries [Serializable].
	/// </summary>
	[Serializable]
	public class ViewDataDTO
	{
		public int ViewId { get; set; }

		public int[] Sequence { get; set; }

		public int[] CompareToSequence { get; set; }

		public string ContainerId { get; set; }

		public int StatsType { get; set; }

		public bool Delta { get; set; }
	}

	public class ViewDescriptorDTO
	{
		public int StatsType { get; set; }

		public bool Delta { get; set; }

		public string NodeFilterId { get; set; }

		public int[] Sequence { get; set; }

		public int[] CompareToSequence { get; set; }

		public bool ScopeToActivity { get; set; }

		public string ApplicationViewId { get; set; }
	}

	public class ContainerPartsDTO
	{
		public PartDTO[] Parts { get; set; }

		/// <summary>
		/// Versions uses the VersionDTO from the ExplorerService legacy namespace, which is why the
		/// type name is written out in full.
		/// </summary>
		public Zalvavia.docuBridge.ExplorerService.API.Legacy.v1.VersionDTO[] Versions { get; set; }
	}
}

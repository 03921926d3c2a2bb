/*
 * Leaf records of a submission unit, each with its keywords. LocalSubmissionCache.GetLeaf finds a
 * leaf by LeafId and by a Section prefix.
 */
using System.Collections.Generic;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
	public class LeafKeyword
	{
		public long LeafId { get; set; }

		public long Id { get; set; }

		public string KeywordType { get; set; }

		public string Type { get; set; }

		public string Value { get; set; }

		/// <summary>
		/// Counts as sender-defined whenever Value is set, even when it is an empty string.
		/// </summary>
		public bool IsSenderDefined()
		{
			return Value != null;
		}
	}

	public class Leaf
	{
		public long SubmissionUnitIdFk { get; set; }

		/// <summary>
		/// Numeric key, distinct from the string LeafId that GetLeaf matches against.
		/// </summary>
		public long Id { get; set; }

		/// <summary>
		/// eCTD v4.0: leaf.id/@root
		/// </summary>
		public string LeafId { get; set; }

		/// <summary>
		/// eCTD v4.0: section.code (found from pattern [/ectd:ectd/ectd:content/*[id=eValLeafId]/(alllevels)/ectd:section[position()=final()]|/ectd:ectd/ectd:content/*[id=eValLeafId]/ectd:section[position()=final()]) 
		/// </summary>
		public string Section { get; set; }

		public string Operation { get; set; }

		public string DocumentPath { get; set; }

		public string ModifiedFile { get; set; }

		public string LeafTitle { get; set; }

		public IList<LeafKeyword> Keywords { get; set; } = new List<LeafKeyword>();
	}
}

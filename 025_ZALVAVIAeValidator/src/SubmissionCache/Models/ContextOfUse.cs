using System.Collections.Generic;
using System.Linq;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
	/// <summary>
	/// Context of use stored under a submission unit, with its keywords and replaced entries.
	/// </summary>
	public class ContextOfUse
	{
		public long SubmissionUnitIdFk { get; set; }

		public long Id { get; set; }

		public string IdRoot { get; set; }

		public string IdExtension { get; set; }

		/// <summary>
		/// eCTD v4.0: regulatoryActivityCascade.code
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// eCTD v4.0: leaf.statusCode
		/// </summary>
		public string StatusCode { get; set; }

		/// <summary>
		/// eCTD v4.0: leaf.outboundReference.reference.document.id/@root
		/// </summary>
		public string DocumentReferenceIdRoot { get; set; }

		/// <summary>
		/// eCTD v4.0: leaf.outboundReference.reference.document.id/@extension
		/// </summary>
		public string DocumentReferenceIdExtension { get; set; }

		/// <summary>
		/// eCTD v4.0: regulatoryActivityCascade.priorityNumber.value
		/// </summary>
		public string PriorityNumber { get; set; }

		public IList<ContextOfUseKeyword> Keywords { get; set; } = new List<ContextOfUseKeyword>();

		public IList<ContextOfUseReplace> Replaces { get; set; } = new List<ContextOfUseReplace>();

		public bool IsUpdate { get; set; }

		/// <summary>
		/// Keyword codes joined by commas in list order, e.g. codes A and B give "A,B"; no keywords
		/// give an empty string.
		/// </summary>
		public string GetKeywordIdentifier()
		{
			return string.Join(",", Keywords.Select((ContextOfUseKeyword keyword) => keyword.Code));
		}
	}

	/// <summary>
	/// Treats two contexts as equal when code and priority number match and one keyword list
	/// contains the other.
	/// </summary>
	internal class ContextOfUsePriorityNumberComparer : IEqualityComparer<ContextOfUse>
	{
		public bool Equals(ContextOfUse cou1, ContextOfUse cou2)
		{
			if (cou1 == null && cou2 == null)
			{
				return true;
			}

			if (cou1 == null || cou2 == null)
			{
				return false;
			}

			if (!string.Equals(cou1.Code, cou2.Code)
				|| cou1.PriorityNumber != cou2.PriorityNumber)
			{
				return false;
			}

			// Keywords of the smaller list are removed by those of the larger; equality holds when
			// nothing is left, so the shorter list must be covered by the longer one. Except uses
			// the keyword type's own equality.
			if (cou1.Keywords.Count >= cou2.Keywords.Count)
			{
				return !cou2.Keywords.Except(cou1.Keywords).Any();
			}

			return !cou1.Keywords.Except(cou2.Keywords).Any();
		}

		/// <summary>
		/// Hashes only code and priority number, which Equals always requires to match, so equal
		/// items share a hash. Throws on a null argument.
		/// </summary>
		public int GetHashCode(ContextOfUse cou)
		{
			var hash = 17;

			hash = hash * 23 + (cou.Code == null ? 0 : cou.Code.GetHashCode());
			hash = hash * 23 + (cou.PriorityNumber == null ? 0 : cou.PriorityNumber.GetHashCode());
			return hash;
		}
	}
}

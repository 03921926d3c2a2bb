/*
 * Treats context-of-use keywords as equal when their code systems agree, handing the test to the
 * keyword's own CodeSystemEquals. Two nulls are equal, and a null is never equal to a keyword.
 */
using System.Collections.Generic;

namespace ZALVAVIA.eValidator.SubmissionCache.Models
{
	internal class ContextOfUseKeywordCodeSystemEqualityComparer : IEqualityComparer<ContextOfUseKeyword>
	{
		public bool Equals(ContextOfUseKeyword couKeyword1, ContextOfUseKeyword couKeyword2)
		{
			if (couKeyword1 == null && couKeyword2 == null)
			{
				return true;
			}

			if (couKeyword1 == null || couKeyword2 == null)
			{
				return false;
			}

			return couKeyword1.CodeSystemEquals(couKeyword2);
		}

		public int GetHashCode(ContextOfUseKeyword couKeyword)
		{
			// Non-predefined keywords hash their full code system, and a null CodeSystem there
			// throws. Predefined ones hash the code system without its version.
			if (!couKeyword.IsPreDefined)
			{
				return couKeyword.CodeSystem.GetHashCode();
			}

			return couKeyword.CodeSystemWithoutVersion().GetHashCode();
		}
	}
}

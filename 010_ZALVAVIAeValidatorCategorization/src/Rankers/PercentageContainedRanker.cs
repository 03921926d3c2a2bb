using ZALVAVIA.eValidator.Categorization.Interfaces;
using ZALVAVIA.eValidator.Categorization.Profiles;
using System;
using System.Linq;
using System.Collections.Generic;

namespace ZALVAVIA.eValidator.Categorization.Rankers
{
	/// <inheritdoc />
	/// <summary>
	/// Ranks profiles by computing the percentage of how many tokens in the expected profile are contained,
	/// with respect to the actual profile. [Bohmack2008Language]
	/// </summary>
	public class PercentageContainedRanker : IRanker<TokenCountProfile>
	{
		/// <summary>
		/// Sorted descending with the best match first. Because the stable ascending sort is
		/// reversed, tied categories come out in reverse input order.
		/// </summary>
		public List<Tuple<TokenCountProfile, double>> Rank(IEnumerable<TokenCountProfile> categories, TokenCountProfile profile)
		{
			return categories.Select(category => Tuple.Create(category, Similarity(category, profile))).OrderBy(tuple => tuple.Item2).Reverse().ToList();
		}

		public double Similarity(TokenCountProfile profileA, TokenCountProfile profileB)
		{
			var expectedTokens = profileA.Tokens.Select(expectedToken => expectedToken.Token);
			// Result is the share of the document's token occurrences found in the category, from
			// 0 to 1. Example: the:5 and xyz:3 with only "the" known gives 5/8 = 0.625. An empty
			// document profile yields 0/0 = NaN.
			return profileB.Tokens.Aggregate(0, (i, actualToken) => expectedTokens.Contains(actualToken.Token) ? i + actualToken.Count : i) / (double)profileB.Tokens.Aggregate(0, (i, tuple) => i + tuple.Count);
		}
	}
}

/*
 * Scores how differently two token-count profiles order their tokens. Each token of the first
 * profile adds the gap between its index there and its first index in the second, or a fixed
 * penalty if the second lacks it. Rank passes the document profile first and sorts ascending, so
 * the closest category comes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVAVIA.eValidator.Categorization.Interfaces;
using ZALVAVIA.eValidator.Categorization.Profiles;

namespace ZALVAVIA.eValidator.Categorization.Rankers
{
	/// <inheritdoc />
	/// <summary>
	/// Ranks profile by computing the sum of the distance of every token in the higher profile,
	/// from the corresponding token in the lower profile. [Cavnar1994ShortWords]
	/// </summary>
	public class OutOfPlaceRanker : IRanker<TokenCountProfile>
	{
		private readonly double _notAvailablePenalty;

		public OutOfPlaceRanker(double notAvailablePenalty)
		{
			_notAvailablePenalty = notAvailablePenalty;
		}

		public List<Tuple<TokenCountProfile, double>> Rank(IEnumerable<TokenCountProfile> categories, TokenCountProfile profile)
		{
			return categories.Select(category => Tuple.Create(category, Similarity(profile, category))).OrderBy(tuple => tuple.Item2).ToList();
		}

		/// <summary>
		/// Tokens found only in profileB add nothing, and an empty profileA scores 0.
		/// </summary>
		public double Similarity(TokenCountProfile profileA, TokenCountProfile profileB)
		{
			double outOfPlaceSum = 0;

			var tokensA = profileA.Tokens;
			var tokensB = profileB.Tokens;

			for (int i = 0; i < tokensA.Count; i++)
			{
				TokenCount tokenA = tokensA[i];
				bool containedInB = false;
				for (int j = 0; j < tokensB.Count; j++)
				{
					TokenCount tokenB = tokensB[j];
					if (tokenA.Token.Equals(tokenB.Token))
					{
						containedInB = true;
						// For example, a token at index 0 here and index 3 in profileB adds 3.
						outOfPlaceSum += Math.Abs(i - j);
						break;
					}
				}
				if (!containedInB)
				{
					outOfPlaceSum += _notAvailablePenalty;
				}
			}

			return outOfPlaceSum;
		}
	}
}

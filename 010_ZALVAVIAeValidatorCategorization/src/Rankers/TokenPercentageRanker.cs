/*
 * Scores probability profiles against each other and orders categories by that score, highest
 * first.
 */
using ZALVAVIA.eValidator.Categorization.Profiles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVAVIA.eValidator.Categorization.Rankers
{
    public class TokenPercentageRanker : Interfaces.IRanker<TokenProbabilityProfile>
    {
        public List<Tuple<TokenProbabilityProfile, double>> Rank(IEnumerable<TokenProbabilityProfile> categories, TokenProbabilityProfile profile)
        {
            // Each category is passed as profileA, so only the category's tokens drive the score.
            // After Reverse, tied categories appear in reverse input order.
            return categories.Select(category => Tuple.Create(category, Similarity(category, profile))).OrderBy(tuple => tuple.Item2).Reverse().ToList();
        }

        public double Similarity(TokenProbabilityProfile profileA, TokenProbabilityProfile profileB)
        {
            // Starts at 1, then subtracts the gap for each shared token and the full share of each
            // token missing from B. Tokens found only in B cost nothing. Example: A {x 0.6, y 0.4}
            // and B {x 0.5, z 0.5} give 1 - 0.1 - 0.4 = 0.5.
            var count = 1d;
            foreach (var t1 in profileA.Tokens)
            {
                var flag = false;
                foreach (var t2 in profileB.Tokens)
                {
                    if (t1.Token.Equals(t2.Token))
                    {
                        flag = true;
                        count -= Math.Abs(t1.Probability - t2.Probability);
                        break;
                    }
                }

                if (!flag)
                {
                    count -= t1.Probability;
                }
            }

            return count;
        }
    }
}

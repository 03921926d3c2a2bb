/*
 * Builds a probability profile from text: tokens are grouped and ordered by descending frequency,
 * optionally cut to the most frequent, and each kept token's share of the kept total is stored.
 */
using ZALVAVIA.eValidator.Categorization.Interfaces;
using ZALVAVIA.eValidator.Categorization.Profiles;
using System.Linq;

namespace ZALVAVIA.eValidator.Categorization.Profiler
{
    public class TokenProbabilityProfiler : IProfiler<TokenProbabilityProfile>
    {
        private readonly int _maxCount;

        public TokenProbabilityProfiler(int maxCount = 0)
        {
            _maxCount = maxCount;
        }

        public TokenProbabilityProfile CreateProfile(string name, ITokenizer tokenizer, string text)
        {
            var tokenGroups = tokenizer.Tokenize(text).GroupBy(token => token).OrderBy(tokenCount => tokenCount.Count()).Reverse();
            // Materializes the groups once, so the total and the mapping below read the same
            // array.
            var tokenGroupArray = tokenGroups as IGrouping<string, string>[] ?? tokenGroups.ToArray();

            //keep only the most frequent tokens
            if (_maxCount > 0)
            {
                tokenGroupArray = tokenGroupArray.Take(_maxCount).ToArray();
            }                
            
            //totalTokenCount
            var totalTokenCount = tokenGroupArray.Aggregate(0L, (l, grouping) => l + grouping.Count());

            //map
            var tokensProbability = tokenGroupArray.Select(tokenCount => new TokenProbability(tokenCount.Key, (double)tokenCount.Count() / totalTokenCount)).ToList();

            return new TokenProbabilityProfile(name, tokensProbability);
        }
    }
}
